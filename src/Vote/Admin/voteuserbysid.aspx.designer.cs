namespace Vote.Admin
{
    public partial class Voteuserbysid
    {
        protected global::System.Web.UI.WebControls.Label lbl_votename;
        protected global::System.Web.UI.WebControls.DropDownList ddl_dept;
    }
}
