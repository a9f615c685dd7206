namespace Vote
{
    public partial class Poll_0
    {
        protected global::System.Web.UI.WebControls.HiddenField hf_voteby;
        protected global::System.Web.UI.WebControls.HiddenField hf_counts;
        protected global::System.Web.UI.WebControls.HiddenField hf_maxperson;
        protected global::System.Web.UI.WebControls.HiddenField hf_cookie_times;
        protected global::System.Web.UI.WebControls.HiddenField hf_cookie_ulists;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow tr_user;
        protected global::System.Web.UI.WebControls.Label lbl_label1name;
        protected global::System.Web.UI.WebControls.TextBox txt_label1value;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow tr_pwd;
        protected global::System.Web.UI.WebControls.Label lbl_label2name;
        protected global::System.Web.UI.WebControls.TextBox txt_label2value;
        protected global::System.Web.UI.WebControls.DropDownList staffs;
        protected global::System.Web.UI.WebControls.Button pollBtn;
    }
}
