/*
 * Saves a company's map position, zoom and name through the admin map page, expects the success
 * alert, and reloads the page to check that each field shows as saved.
 */
using Xunit;

[Collection("site")]
public class CarTests(SiteFixture site)
{
    [Fact]
    public void CompanyMapPositionIsKept()
    {
        var c = new Client(site);
        var saved = c.Post("/Car/admin/Map_CompanySet.aspx", "save", new() { ["lat"] = "31.2304", ["lng"] = "121.4737", ["zoom"] = "15", ["company"] = "上海分公司" });
        Assert.Equal("标注成功", saved.Alert);
        var again = c.Get("/Car/admin/Map_CompanySet.aspx");
        Assert.Equal("31.2304", again.Value("lat"));
        Assert.Equal("121.4737", again.Value("lng"));
        Assert.Equal("15", again.Value("zoom"));
        Assert.Equal("上海分公司", again.Value("company"));
    }
}
