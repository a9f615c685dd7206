namespace Vote.Admin
{
    public partial class Vote_Data
    {
        protected global::System.Web.UI.WebControls.DropDownList ddl_votesubject;
        protected global::System.Web.UI.WebControls.TextBox txt_dt1;
        protected global::System.Web.UI.WebControls.TextBox txt_dt2;
        protected global::System.Web.UI.WebControls.Button Button1;
        protected global::System.Web.UI.WebControls.Label lbl_total;
        protected global::System.Web.UI.WebControls.Label lbl_people;
        protected global::System.Web.UI.WebControls.GridView GridView1;
    }
}
