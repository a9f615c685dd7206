/*
 * Imports users from an uploaded Excel sheet into users_users, matching rows by username.
 * Page_Load picks a title, target table and column-to-header list from the types query value, and
 * only users is handled. Button1_Click saves the upload under ../temp and reads it with
 * ExcelHelper. If asked, it first empties the user and role tables and recreates the admin
 * account. It then inserts or updates each row and finally gives a fixed password value to every
 * user whose password is still null.
 */
using System;
using Vote;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Data.SqlClient;
using System.IO;

using DNTCommon;

namespace Dotnet.Admin
{
    public partial class Users_Import_Data : AdmBase
    {
        private string title = "";
        private string types = "";
        private string tablename = "";
        /// <summary>
        /// Each entry pairs a database column at index 0 with the Excel header text at index 1.
        /// BulkCopy maps columns through it, and Page_Load rebuilds it on every request.
        /// </summary>
        private List<string[]> list = new List<string[]>();

        protected void Page_Load(object sender, EventArgs e)
        {

            types = Request.QueryString["types"];

            // Any types value other than users leaves title, tablename and list empty.
            switch (types)
            {
       
                case "users":
                    title = "导入用户数据";
                    tablename = "users_users";
                     list.Add(new string[] { "uid", "UID" });
                           list.Add(new string[] { "username", "用户名" });
                           list.Add(new string[] { "displayname", "显示名" });
                           list.Add(new string[] { "StaffCode", "员工号" });
                           list.Add(new string[] { "Tel", "电话" });
                           list.Add(new string[] { "fax", "传真" });
                           list.Add(new string[] { "email", "邮件" });
                           list.Add(new string[] { "Title", "职务" });
                           list.Add(new string[] { "Department", "部门" });
                           list.Add(new string[] { "mobile", "私人手机" });
                           list.Add(new string[] { "sex", "性别" });
                           list.Add(new string[] { "Company", "公司组织" });
                           list.Add(new string[] { "intro", "自我简介" });
                       
                    break;
            }


            hf_tablename.Value = tablename;
            lbl_title.Text = title;
        }

        protected void Button1_Click(object sender, EventArgs e)
        {

            string sql = "";
            string importfile="";


            if (FileUpload1.HasFile)
            {



                //上传文件
                string ext = Path.GetExtension(FileUpload1.PostedFile.FileName).ToLower();
                // Only the extension of the client's file name is checked, compared in lower case,
                // so a name ending in .XLSX also passes.
                if (ext != ".xls" && ext != ".xlsx")
                {
                    Helper.Result(this, "上传文件扩展必须是(xls/xlsx)文件！");
                    return;
                }
                // The saved name is a 14-digit timestamp to the second plus the extension, so
                // uploads in the same second with the same extension get the same path.
                importfile = "../temp/" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ext;

                FileUpload1.SaveAs(Server.MapPath(importfile));

                DataTable TableExcel = ExcelHelper.ExcelToTable(importfile);


                //如果选择了清空数据库
                if (cb_del.Checked)
                {

                    // Role links are truncated together with the users so that no
                    // users_usersinroles row is left for a uid that no longer exists.
                    DBHelper.Instance.ExeNonquery(" truncate table  users_usersinroles; truncate table users_users ");

                    // The batch makes sure an account named admin exists with a fixed password
                    // value, inserting it or resetting it. It then looks up that account's uid and
                    // adds the administrators role if it is missing. Running it right after the
                    // truncate restores an admin account.
                    sql = @"
                        declare @uid int 
                        declare @username nvarchar(50)  
                        set @username='admin' 

                        if(not exists(select * from users_users where username=@username))
                            begin 
                              insert into users_users(username,Password)values(@username,'CE-0B-FD-15-05-9B-68-D6-76-88-88-4D-7A-3D-3E-8C')
                            end
                        else
                            begin
                              update users_users set Password='CE-0B-FD-15-05-9B-68-D6-76-88-88-4D-7A-3D-3E-8C' where username=@username
                            end


                        select @uid=uid from users_users where username=@username

                        if(not exists(select * from users_usersinroles where  uid=@uid and rolename='administrators'))
                        begin
                          insert into users_usersinroles(uid,rolename)values(@uid,'administrators')
                        end
                    ";

                    DBHelper.Instance.ExeNonquery(sql);


                }


                SqlConnection conn = new SqlConnection(Helper.GetCon());

                SqlCommand comm = new SqlCommand();


                comm.Connection = conn;
                // Each statement run on this command may take up to 900 seconds.
                comm.CommandTimeout = 900;

                conn.Open();



               string username="";
               string password="";

                // Rows whose username is empty after trimming are skipped. Reading a cell by
                // header name throws if the sheet lacks one of the expected columns.
                foreach (DataRow dr in TableExcel.Rows)
                {

                    username = dr["用户名"].ToString().Trim();
                    password = dr["密码"].ToString().Trim();
                   
                    if (username != "")
                    {

                        // A blank password cell selects the statement that leaves password out, so
                        // an existing user keeps the stored password and a new user gets null,
                        // which the update after the loop then fills.
                        if (password != "")
                        {


                            // The password parameter is added only in this branch and before the
                            // SQL text is chosen. Parameters.Clear after each execution keeps it
                            // from carrying over to the next row.
                            comm.Parameters.AddWithValue("@password", Helper.Encrypt(password));
                             sql=@"

                if(not exists( select * from users_users where username=@username ))
                begin  
                   INSERT INTO users_users(username,displayname,staffcode,tel,fax,email,title,department,mobile, sex,company,intro,password)
                   values(@username,@displayname,@staffcode,@tel,@fax,@email,@title,@department,@mobile,@sex,@company,@intro,@password) 
                end
 
                else
                begin
                  update users_users set displayname=@displayname, password=@password, staffcode=@staffcode,tel=@tel,fax=@fax, email=@email,title=@title, department=@department,mobile=@mobile, sex=@sex, company=@company, intro=@intro where username=@username
                end
  
               ";
                        }
                        else
                        {

                            sql=@"

                if(not exists( select * from users_users where username=@username ))
                begin  
                   INSERT INTO users_users(username,displayname,staffcode,tel,fax,email,title,department,mobile, sex,company,intro)
                   values(@username,@displayname,@staffcode,@tel,@fax,@email,@title,@department,@mobile,@sex,@company,@intro) 
                end
 
                else
                begin
                  update users_users set displayname=@displayname, staffcode=@staffcode,tel=@tel,fax=@fax, email=@email,title=@title, department=@department,mobile=@mobile, sex=@sex, company=@company, intro=@intro where username=@username
                end
  
               ";


                        }


                        // The untrimmed cell is bound as @username, although the empty check above
                        // used the trimmed text.
                        comm.Parameters.AddWithValue("@username", dr["用户名"]);
                        comm.Parameters.AddWithValue("@displayname", dr["显示名"]);
                        comm.Parameters.AddWithValue("@staffcode", dr["员工号"]);
                        comm.Parameters.AddWithValue("@tel", dr["电话"]);
                        comm.Parameters.AddWithValue("@fax", dr["传真"]);
                        comm.Parameters.AddWithValue("@email",dr["邮件"]);
                        comm.Parameters.AddWithValue("@title", dr["职务"]);
                        comm.Parameters.AddWithValue("@department", dr["部门"]);
                        comm.Parameters.AddWithValue("@mobile",dr["私人手机"]);
                        comm.Parameters.AddWithValue("@sex",dr["性别"]);
                        comm.Parameters.AddWithValue("@company", dr["公司组织"]);
                        comm.Parameters.AddWithValue("@intro", dr["自我简介"]);

                        comm.CommandText = sql;
                        comm.ExecuteNonQuery();
                        // Clearing after each execution lets the one command object be reused with
                        // a fresh parameter set for the next row.
                        comm.Parameters.Clear();
                                                                                                          
                    }
                
                
                }
             


                conn.Close();

                
                //默认账户为空的 设置其密码

              
                    sql = " update users_users set password='CE-0B-FD-15-05-9B-68-D6-76-88-88-4D-7A-3D-3E-8C' where password is null ";
                    // This runs after the loop, so every user left without a password gets the
                    // same fixed password value, whether the user was just inserted or was already
                    // in the table.
                    DBHelper.Instance.ExeNonquery(sql);
              
                
                // The message depends on whether the tables were emptied, because that path also
                // rebuilt the admin account.
                if (cb_del.Checked)
                {
                    Helper.Result(this, "导入清空了管理员管理员账户，系统将自动建立admin并重置其密码为123456");
                }
                else
                {

                    Helper.Result(this, "操作成功，如果新用户未设置密码，系统将统一重置为123456");
                }
            }


        }



        /// <summary>
        /// 导数据  
        /// </summary>
        public void BulkCopy(string strTableName, DataTable dtData)
        {
           
            // Opens its own connection from the named connection string rather than from the one
            // Helper.GetCon() returns.
            string connectionString = Helper.GetCon("connectionString");

            // KeepIdentity writes the uid values from the source into the identity column instead
            // of letting the server generate them.
            using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connectionString, SqlBulkCopyOptions.KeepIdentity))
            {                
                bulkCopy.DestinationTableName = strTableName;//要插入的表   
                for (int i = 0; i < list.Count; i++)
                {
                    // Maps from the Excel header at list[i][1] to the database column at
                    // list[i][0], so the source column for the email header goes into email.
                    bulkCopy.ColumnMappings.Add(list[i][1], list[i][0]);
                }
                bulkCopy.WriteToServer(dtData);
                bulkCopy.Close();
            }
       

        }
    }
}
