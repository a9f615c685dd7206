namespace Vote
{
    public partial class Result_0
    {
        protected global::System.Web.UI.WebControls.Literal lt_title;
        protected global::System.Web.UI.WebControls.Repeater dl_lists;
    }
}
