namespace Vote.Admin
{
    public partial class ip_fx
    {
        protected global::System.Web.UI.WebControls.Button btn_gen_pro;
        protected global::System.Web.UI.WebControls.DropDownList ddl_votesubject;
        protected global::System.Web.UI.WebControls.TextBox txt_ip;
        protected global::System.Web.UI.WebControls.TextBox txt_dt1;
        protected global::System.Web.UI.WebControls.TextBox txt_dt2;
        protected global::System.Web.UI.WebControls.Button Button1;
        protected global::System.Web.UI.WebControls.GridView gv_list;
    }
}
