using System;
using System.Web;
using System.Web.Security;

using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

/// <summary>
///内部管理首页 的摘要说明
/// </summary>
public class AdmBase : System.Web.UI.Page
{
    /// <summary>
    /// Init runs before the Page_Load of any derived page; Response.Redirect(url) ends the
    /// response, so a denied request never reaches that code.
    /// </summary>
    public void Page_Init()
    {        
        CopyRight.Check(this.Page);
        if(!UserHelper.IsInRole("administrators"))
        {
            Response.Redirect("../deny.aspx");
        }


    }


}



namespace Vote.Admin
{
    public partial class About_Intro : AdmBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
