namespace Dotnet.Admin
{
    public partial class User_MoveDept
    {
        protected global::System.Web.UI.WebControls.DropDownList ddl_dept;
    }
}
