namespace Vote.vote
{
    public partial class Votes_0
    {
        protected global::System.Web.UI.WebControls.Literal lt_title;
        protected global::System.Web.UI.WebControls.Literal lt_s;
        protected global::System.Web.UI.WebControls.Literal lt_e;
        protected global::System.Web.UI.WebControls.Label lt_intro;
        protected global::System.Web.UI.WebControls.Repeater dl_staff;
        protected global::System.Web.UI.WebControls.Label status;
    }
}
