namespace Vote.Admin
{
    public partial class Vote_Addnew
    {
        protected global::System.Web.UI.WebControls.TextBox txt_votename;
        protected global::System.Web.UI.WebControls.DropDownList ddl_category;
        protected global::System.Web.UI.WebControls.TextBox txt_start;
        protected global::System.Web.UI.WebControls.TextBox txt_end;
        protected global::System.Web.UI.WebControls.RadioButtonList rbl_voteby;
        protected global::System.Web.UI.WebControls.TextBox txt_counts;
        protected global::System.Web.UI.WebControls.TextBox txt_maxperperson;
        protected global::System.Web.UI.WebControls.TextBox txt_timeduring;
        protected global::System.Web.UI.WebControls.TextBox txt_law;
        protected global::System.Web.UI.WebControls.RadioButtonList rbl_theme;
        protected global::System.Web.UI.WebControls.Button btn_add;
    }
}
