namespace Dotnet.Admin
{
    public partial class Users_Role
    {
        protected global::System.Web.UI.WebControls.TextBox txt_catname;
    }
}
