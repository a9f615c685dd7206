/*
 * Loads the signed-in user's stored profile into the form on first request, and writes the edited
 * fields back when the form is submitted. Page_Load sends visitors whose user id is not positive
 * to login.aspx. Otherwise it copies the first row returned by UsersHelper.GetUserInfoById into
 * the text boxes, check boxes and sex drop-down. submit_Click sends the same fields, keyed by
 * UserHelper.GetUserId, to UsersHelper.UpdateUser. When Helper.IsUseAd is true, it then shows a
 * message that the update succeeded locally but that the Windows server will overwrite it at the
 * next login under domain AD mode.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
namespace Book
{
    public class MyProfile : System.Web.UI.Page
    {
        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected TextBox username;
        protected RequiredFieldValidator RequiredFieldValidator2;
        protected TextBox password;
        protected TextBox mobile;
        protected TextBox email;
        protected RegularExpressionValidator RegularExpressionValidator1;
        protected TextBox department;
        protected TextBox txt_displayname;
        protected TextBox tel;
        protected TextBox fax;
        protected TextBox office;
        protected TextBox txt_title;
        protected TextBox txt_staffcode;
        protected TextBox image_small;
        protected TextBox image_big;
        protected DropDownList ddl_sex;
        protected TextBox txt_intro;
        protected Button submit;
        protected CheckBox cb_ismgr;
        protected CheckBox cb_issec;
        protected CheckBox cb_isstaff;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                if (UserHelper.GetUserId <= 0)
                {

                    // Response.Redirect with only a URL ends the response, so the form-filling
                    // below does not run for anonymous visitors.
                    Response.Redirect("login.aspx");
                }
                if (!Page.IsPostBack)
                {
                    DataTable list = UsersHelper.GetUserInfoById(UserHelper.GetUserId);
                    // When no row comes back, every control keeps its markup default.
                    if (list.Rows.Count > 0)
                    {
                        var row = list.Rows[0];

                        username.Text = row["username"].ToString();
                        this.email.Text = row["email"].ToString();
                        this.department.Text = row["department"].ToString();
                        this.txt_displayname.Text = row["displayname"].ToString();
                        this.tel.Text = row["tel"].ToString();
                        this.fax.Text = row["fax"].ToString();
                        this.office.Text = row["office"].ToString();
                        this.txt_title.Text = row["title"].ToString();
                        this.txt_staffcode.Text = row["staffcode"].ToString();
                        // The small-image box takes the "avtor" column, and image_big is not
                        // filled from the row.
                        this.image_small.Text = row["avtor"].ToString();
                        this.txt_intro.Text = row["intro"].ToString();
                        this.mobile.Text = row["mobile"].ToString();

                        // Only the exact text "1" checks a box. Any other value, including a
                        // database null (which ToString turns into an empty string), leaves it
                        // unchecked.
                        cb_issec.Checked = row["issec"].ToString() == "1" ? true : false;
                        cb_ismgr.Checked = row["ismgr"].ToString() == "1" ? true : false;
                        cb_isstaff.Checked = row["isstaff"].ToString() == "1" ? true : false;
                        try
                        {
                            // FindByValue returns null when no item has the stored value. The
                            // exception is caught, so the drop-down keeps its default selection.
                            this.ddl_sex.Items.FindByValue(row["sex"].ToString()).Selected = true;
                        }
                        catch (Exception ss)
                        {
                        }



                    }
                }
            }
        }

        protected void submit_Click(object sender, EventArgs e)
        {
            string isstaff = "1";
            string ismgr = "0";
            string issec = "0";
            isstaff = cb_isstaff.Checked ? "1" : "0";
            ismgr = cb_ismgr.Checked ? "1" : "0";
            issec = cb_issec.Checked ? "1" : "0";


            if (Helper.IsUseAd == true)
            {

                // The password box's text is passed exactly as typed, and the last argument is
                // always an empty string. SelectedItem falls back to the first list item when none
                // is chosen, so the list needs at least one item.
                UsersHelper.UpdateUser(UserHelper.GetUserId, username.Text, password.Text, email.Text, this.department.Text, this.txt_displayname.Text
                  , this.tel.Text, this.fax.Text, this.office.Text, this.txt_title.Text, this.txt_staffcode.Text, this.image_small.Text, this.ddl_sex.SelectedItem.Value
                  , this.txt_intro.Text, this.mobile.Text, "");

                Helper.Result(this.Page, "本地更新成功,但是在集成域AD模式下，windows server会在下次登录时，再次覆盖本次更新，请联系管理员在服务器上更新。");
            }
            else
            {
                // This is the same update call as the AD branch; only the message shown afterwards
                // differs.
                UsersHelper.UpdateUser(UserHelper.GetUserId, username.Text, password.Text, email.Text, this.department.Text, this.txt_displayname.Text
                   , this.tel.Text, this.fax.Text, this.office.Text, this.txt_title.Text, this.txt_staffcode.Text, this.image_small.Text, this.ddl_sex.SelectedItem.Value
                   , this.txt_intro.Text, this.mobile.Text, "");
                Helper.Result(this.Page, "操作成功");
                Helper.Result(this.Page, "更新成功");

            }
        }
    }
}
