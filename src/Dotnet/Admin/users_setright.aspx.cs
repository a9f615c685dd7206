/*
 * Edits role membership either for one user, given by id, or for a batch of users, given by uids.
 * On the first load ctlRoles is filled from UsersHelper.GetAllRoles. For a single user, the roles
 * already held go on the right and the rest on the left. Button1_Click replaces a single user's
 * roles or adds the chosen roles to each batch user, while reset_Click clears the batch users'
 * roles first. uid and uids are read on every request, so postbacks act on the same users.
 */
using System;
using Vote;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data;

using DNTCommon;



namespace Dotnet.Admin
{
    public partial class Users_SetRight : AdmBase
    {

        int uid = 0;
        string uids = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(Request.QueryString["id"]))
            {
                // int.Parse throws when id is not a number.
                uid = int.Parse(Request.QueryString["id"]);
            }

            if (!String.IsNullOrEmpty(Request.QueryString["uids"]) && Regex.IsMatch(Request.QueryString["uids"], @"^\d+(,\d+)*$"))
            {

                uids = Request.QueryString["uids"];

            }
           
            if (!Page.IsPostBack)
            {


                //绑定角色
                DataTable table = UsersHelper.GetAllRoles();
                

                ArrayList roles = new ArrayList();
                foreach (DataRow dr in table.Rows)
                {
                    roles.Add(dr["rolename"].ToString());
                }

               

                if (uid > 0 )
                {

                    // Rows[0] throws if no user has this id.
                    lbl_username.Text = UsersHelper.GetUserInfoById(uid).Rows[0]["displayname"].ToString();

                    reset.Visible=false;
                    //已有角色
                    string[] roleArray = UsersHelper.GetUserRolesString(uid).Split(';');



                    string js = "<script>";


                    foreach (string str in roleArray)
                    {
                        if (str != "")
                        {
                            // Each held role is put in the right box by startup script and removed
                            // from the left list, so it appears on one side only.
                            js = js + "AddListItem( document.getElementById('" + ctlRoles.ClientID + "_rightlstbox') ,'" + str + "', '" + str + "');";
                             roles.Remove(str);
                        }
                    }

                    js = js + "</script>";
                    ctlRoles.LeftListDataSource = roles;
                    ctlRoles.RightListDataSource = roleArray;

                    ctlRoles.DataBind();
                    Page.RegisterStartupScript("registerSelected", js);

                }

               
               


                if (uids != "")
                {

                    ctlRoles.LeftListDataSource = roles;

                    ctlRoles.DataBind();

                    // In batch mode the update button only adds roles, while reset removes
                    // existing ones first, and each button's confirm prompt says so.
                    Button1.Attributes.Add("onclick", "return confirm('更新角色会保留原有角色');");
                    reset.Attributes.Add("onclick", "return confirm('重置角色会删除原有所有的角色');");

                    reset.Visible = true;

                }

                



            }


        }

        protected void Button1_Click(object sender, EventArgs e)
        {

            ArrayList list = new ArrayList();

            foreach (ListItem li in ctlRoles.RightItems)
            {
                list.Add(li.Text);
            }

            string[] newroles = (string[])list.ToArray(typeof(string));


            // A single user takes precedence, and batch mode runs only when no id was given.
            if (uid > 0 )
            {

                UsersHelper.UpdateUserRoles(uid, newroles);

                Helper.ResultRefresh(this, "操作成功");
            }
            else
            {
                if (uids != "")
                { 
                    string[] ids = uids.Split(',');
                    string _sql = "";
                    //更新这些用户的角色
                    foreach (string str in newroles)
                    {
        
                        foreach (string id in ids)
                        {
                            if (str != "" && id != "") {
                                // Each role and user pair adds one insert guarded by not exists,
                                // so 2 roles and 3 users give 6 statements, and roles a user
                                // already has are not duplicated. The ids are safe to inline
                                // because Page_Load already checked them against the digit-list
                                // regex.
                                _sql = _sql + " if(not exists(select * from users_usersinroles where uid=" + id + " and rolename='" + str.Replace("'", "''") + "' ))\r\n"
                                + "                                    begin\r\n"
                            + "                                     insert into users_usersinroles(uid,rolename) values(" + id + ",'" + str.Replace("'", "''") + "' )\r\n"
                                + "                                    end  ; ";
                            }
                        }

                    }
                    // When no roles were chosen nothing runs and no message is shown.
                    if (_sql != "")
                    {
                        DBHelper.Instance.ExeNonquery(_sql);
                        Helper.ResultRefresh(this, "操作成功,您可以点击具体用户的角色来查看效果");
                    }

                }
            }


        }

        //全部重设角色
        protected void reset_Click(object sender, EventArgs e)
        {
            if (uids != "")
            {

                // The delete runs before any insert is built, so choosing no roles leaves the
                // batch users with none.
                DBHelper.Instance.ExeNonquery(" delete from users_usersinroles where uid in (" + uids + ") ");

                string _sql = "";

                string[] ids = uids.Split(',');

             

                //更新所有用户的角色
                foreach (ListItem li in ctlRoles.RightItems)
                {

                    if (li.Text != "")
                    {
                        foreach (string id in ids)
                        {

                            // No existence check is needed because the delete above cleared these
                            // users' rows.
                            _sql = _sql + "  insert into users_usersinroles(uid,rolename) values(" + id + ",'" + li.Text.Replace("'", "''") + "' );   ";
                        }
                    }
                }



                if (_sql != "")
                {
                    DBHelper.Instance.ExeNonquery(_sql);
                }


                Helper.ResultRefresh(this, "操作成功,您可以点击具体用户的角色来查看效果");

            }
            
        }
    }
}
