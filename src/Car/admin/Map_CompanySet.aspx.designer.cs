namespace Car.admin
{
    public partial class Map_CompanySet
    {
        protected global::System.Web.UI.WebControls.TextBox company;
        protected global::System.Web.UI.WebControls.TextBox lat;
        protected global::System.Web.UI.WebControls.TextBox lng;
        protected global::System.Web.UI.WebControls.DropDownList zoom;
        protected global::System.Web.UI.WebControls.Button save;
    }
}
