namespace Dotnet.Admin
{
    public partial class Users_Lists
    {
        protected global::System.Web.UI.WebControls.DropDownList ddl_dept;
        protected global::System.Web.UI.WebControls.ListView ListView1;
    }
}
