/*
 * A web control that renders two multi-select lists with four buttons that move selected or all
 * options between them. Moves happen only in the browser, so client script mirrors each list into
 * a hidden field as URL-encoded text:value pairs joined by commas. On postback, LoadPosted parses
 * those fields into LeftItems and RightItems the first time either is read.
 */
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Dotnetcms.Controls
{
    /// <summary>
    /// 左右两个列表，中间按钮移动选项；右边的选项回传后在 RightItems 中
    /// </summary>
    public class xMover : WebControl, INamingContainer
    {
        private ListItemCollection leftItems = new ListItemCollection();
        private ListItemCollection rightItems = new ListItemCollection();
        /// <summary>
        /// Set once posted values are parsed or data is bound, so later reads neither parse again
        /// nor overwrite bound items.
        /// </summary>
        private bool loaded = false;

        public object LeftListDataSource { get; set; }
        public string LeftListDataTextField { get; set; }
        public string LeftListDataValueField { get; set; }
        public object RightListDataSource { get; set; }

        public ListItemCollection LeftItems
        {
            get { LoadPosted(); return leftItems; }
        }

        public ListItemCollection RightItems
        {
            get { LoadPosted(); return rightItems; }
        }

        private void LoadPosted()
        {
            // Outside a postback, the collections keep whatever DataBind or other code put in
            // them.
            if (loaded || Page == null || !Page.IsPostBack)
                return;
            loaded = true;
            Parse(Page.Request.Form[ClientID + "_left"], leftItems);
            Parse(Page.Request.Form[ClientID + "_right"], rightItems);
        }

        private static void Parse(string posted, ListItemCollection items)
        {
            items.Clear();
            // URL encoding keeps commas and colons inside text or values from breaking the split;
            // parts without exactly one colon are dropped.
            foreach (string part in (posted ?? "").Split(','))
            {
                string[] tv = part.Split(':');
                if (tv.Length == 2)
                    items.Add(new ListItem(HttpUtility.UrlDecode(tv[0]), HttpUtility.UrlDecode(tv[1])));
            }
        }

        public override void DataBind()
        {
            // Posted values are loaded and the flag is set before binding, so a later read of
            // LeftItems or RightItems does not replace bound items with posted ones. Only a list
            // whose data source is set is replaced.
            LoadPosted();
            loaded = true;
            if (LeftListDataSource != null)
            {
                leftItems.Clear();
                Fill(LeftListDataSource, leftItems);
            }
            if (RightListDataSource != null)
            {
                rightItems.Clear();
                Fill(RightListDataSource, rightItems);
            }
        }

        private void Fill(object source, ListItemCollection items)
        {
            // A DataSet binds through the default view of its first table.
            if (source is DataSet)
                source = ((DataSet)source).Tables[0].DefaultView;
            foreach (object o in (IEnumerable)source)
            {
                // Both lists use the left list's field names; without them, each item's ToString
                // serves as both text and value. Empty texts and repeated values are skipped.
                string text = LeftListDataTextField == null ? o.ToString() : DataBinder.GetPropertyValue(o, LeftListDataTextField, null);
                string value = LeftListDataValueField == null ? text : DataBinder.GetPropertyValue(o, LeftListDataValueField, null);
                if (text != "" && items.FindByValue(value) == null)
                    items.Add(new ListItem(text, value));
            }
        }

        private static string Serialize(ListItemCollection items)
        {
            StringBuilder sb = new StringBuilder();
            // Matches the client script's format: text "A,B" with value "1" becomes "A%2cB:1".
            foreach (ListItem li in items)
                sb.Append(sb.Length > 0 ? "," : "").Append(HttpUtility.UrlEncode(li.Text)).Append(':').Append(HttpUtility.UrlEncode(li.Value));
            return sb.ToString();
        }

        protected override void OnPreRender(System.EventArgs e)
        {
            base.OnPreRender(e);
            // The script is registered under one key, so a page with several movers includes it
            // once. Each function finds its lists and hidden fields from the control's client id.
            // AddListItem skips values already in the target list.
            Page.ClientScript.RegisterClientScriptBlock(typeof(xMover), "xMover", @"<script>
function xMoverSync(id){ var s=function(l){var a=[];for(var i=0;i<l.options.length;i++){a.push(encodeURIComponent(l.options[i].text)+':'+encodeURIComponent(l.options[i].value));}return a.join(',');};
 document.getElementById(id+'_left').value=s(document.getElementById(id+'_leftlstbox')); document.getElementById(id+'_right').value=s(document.getElementById(id+'_rightlstbox')); }
function AddListItem(listbox,text,value){ for(var i=0;i<listbox.options.length;i++){ if(listbox.options[i].value==value) return; }
 listbox.options.add(new Option(text,value)); xMoverSync(listbox.id.replace(/_(left|right)lstbox$/,'')); }
function xMoverMove(id,from,to,all){ var f=document.getElementById(id+from), t=document.getElementById(id+to);
 for(var i=0;i<f.options.length;i++){ if(all||f.options[i].selected){ AddListItem(t,f.options[i].text,f.options[i].value); f.remove(i--); } } xMoverSync(id); }
</script>");
        }

        private void RenderList(HtmlTextWriter w, string suffix, ListItemCollection items)
        {
            w.Write("<select multiple=\"multiple\" size=\"12\" style=\"width:180px\" id=\"" + ClientID + suffix + "\">");
            foreach (ListItem li in items)
                w.Write("<option value=\"" + HttpUtility.HtmlAttributeEncode(li.Value) + "\">" + HttpUtility.HtmlEncode(li.Text) + "</option>");
            w.Write("</select>");
        }

        protected override void Render(HtmlTextWriter w)
        {
            string id = ClientID;
            w.Write("<table id=\"" + id + "\"><tr><td>");
            RenderList(w, "_leftlstbox", LeftItems);
            w.Write("</td><td>");
            // Each entry pairs a button label with its source list, its target list, and whether
            // to move all options or only the selected ones.
            foreach (string[] b in new string[][] { new string[] { "&gt;", "'_leftlstbox','_rightlstbox',false" }, new string[] { "&gt;&gt;", "'_leftlstbox','_rightlstbox',true" }, new string[] { "&lt;", "'_rightlstbox','_leftlstbox',false" }, new string[] { "&lt;&lt;", "'_rightlstbox','_leftlstbox',true" } })
                w.Write("<input type=\"button\" value=\"" + b[0] + "\" onclick=\"xMoverMove('" + id + "'," + b[1] + ")\" /><br />");
            w.Write("</td><td>");
            RenderList(w, "_rightlstbox", RightItems);
            w.Write("</td></tr></table>");
            // The hidden fields are filled with the server-side lists, so a postback without any
            // move still returns the current items.
            w.Write("<input type=\"hidden\" name=\"" + id + "_left\" id=\"" + id + "_left\" value=\"" + HttpUtility.HtmlAttributeEncode(Serialize(LeftItems)) + "\" />");
            w.Write("<input type=\"hidden\" name=\"" + id + "_right\" id=\"" + id + "_right\" value=\"" + HttpUtility.HtmlAttributeEncode(Serialize(RightItems)) + "\" />");
        }
    }
}
