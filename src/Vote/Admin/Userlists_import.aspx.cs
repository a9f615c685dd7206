/*
 * Imports users from an uploaded Excel workbook into users_users. The upload must have an .xls or
 * .xlsx extension; it is saved under temp/ with a timestamp prefix and opened through OLE DB,
 * using Jet for .xls and ACE for .xlsx, to look for the sheet 员工模板. If the sheet exists, its rows
 * are read into a DataTable. When the checkbox is ticked, every user whose username differs from
 * UserHelper.GetLoginName is deleted first. Each row with a login name is then inserted, or
 * updated when that username already exists, with the password stored through Helper.Encrypt. A
 * missing file, a wrong extension or a missing sheet ends with a message and no database change.
 */
namespace  Vote.Admin
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;
    using System.IO;
    using System.Data.OleDb;
    using System.Data.SqlClient;
    public partial class Imports_Excel_Users : AdmBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
        protected void btnUpload_Click(object sender, EventArgs e)
        {
            // FileName is empty when no file was posted.
            if (string.IsNullOrEmpty(fudExcel.FileName))
            {
                Helper.Result(this, "请选择上传文件！");
            }
            else
            {
                //1、获取上传文件大小，扩展名，判断格式
                string extName = Path.GetExtension(fudExcel.FileName);
                // The comparison is case-sensitive, so an upload named staff.XLSX is rejected
                // here.
                if (extName != ".xls" && extName != ".xlsx")
                {
                    Helper.Result(this, "上传文件扩展必须是(xls/xlsx)文件！");
                    return;
                }
                else
                {
                    //2、因为Excel会对带有数字开始命名的列，或者带有数字开始命名的Excel列名称，需要修改文件名称
                    string newFile = string.Empty;
                    //上传文件路径
                    string virPath = AppHelper.GetAppPath() + "temp/";
                    //服务器硬盘路径
                    string strPath = Server.MapPath(virPath);
                    // The name becomes <yyyyMMddHHmmss>staff.xlsx for an upload named staff.xlsx,
                    // so uploads with the same name in different seconds do not overwrite each
                    // other.
                    string strName = DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetFileName(fudExcel.FileName);
                    newFile = strPath + strName;
                    //3、保存文件到服务器
                    fudExcel.SaveAs(newFile);
                    //4、读取Excel文件数据,判断有没有'员工模板'工作薄
                    bool isExistSheet = false;
                    DataTable dt = new DataTable();
                    // OLE DB lists each Excel worksheet with a trailing $, so the $ is added
                    // before the comparison.
                    string sheetName = "员工模板" + "$";
                    string connStr = "";
                    //32位Excel驱动
                    if (newFile.ToLower().EndsWith(".xls"))
                    {
                        // HDR=YES makes the first sheet row supply the column names read in the
                        // loop below; the file path is wrapped in single quotes inside the
                        // connection string.
                        connStr = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source='" + newFile + "';Extended Properties='Excel 8.0;HDR=YES' ";
                    }
                    else
                    {
                        connStr = "Provider=Microsoft.Ace.OleDb.12.0;Data Source='" + newFile + "';Extended Properties='Excel 12.0;HDR=YES' ";
                    }

                    OleDbConnection odbc = new OleDbConnection(connStr);
                    odbc.Open();
                    //用OleDbSchemaGuid.Tables枚举获得表的架构，用的是更通用的类型，
                    DataTable sheets = odbc.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
                    odbc.Close();
                    if (sheets.Rows.Count > 0)
                    {
                        foreach (DataRow sheet in sheets.Rows)
                        {
                            // Column 2 of the OLE DB tables schema is TABLE_NAME.
                            if (sheet[2].ToString() == sheetName)
                            {
                                isExistSheet = true;
                                break;  //存在员工工作薄
                            }
                        }
                    }
                    string teahidden = "";
                    string teahname = "";
                    string teahpwd = "";
                    string teahworkid = "";
                    string teahdepartment = "";  string teahmail = "";
                    string teahphone = "";
                    if (isExistSheet)//是否存在员工工作薄
                    {
                        // The sheet name is bracketed in the query because it ends in $.
                        OleDbDataAdapter mycommand = new OleDbDataAdapter("select * from [" + sheetName + "]", connStr);
                        mycommand.Fill(dt);
                        // The delete runs before the import loop and separately from it, so its
                        // effect stays even if a later row fails.
                        if (cb_deletemember.Checked)
                        {
                            SqlConnection delConn = new SqlConnection(Helper.GetCon());
                            SqlCommand delCmd = new SqlCommand(" delete from users_users where username<>@username", delConn);
                            // Appending "" turns a null login name into an empty string, so the
                            // parameter always has a value.
                            delCmd.Parameters.AddWithValue("@username", UserHelper.GetLoginName + "");
                            delConn.Open();
                            delCmd.ExecuteNonQuery();
                            delConn.Close();
                        }
                        SqlConnection conn = new SqlConnection(Helper.GetCon());
                        SqlCommand cmd = new SqlCommand();
                        cmd.Connection = conn;
                        conn.Open();
                        foreach (DataRow dr in dt.Rows)
                        {
                            // The sheet must have columns headed 登录名, 显示名, 密码, 员工号, 部门, 邮件 and 电话,
                            // or the indexer throws. Values are trimmed, a blank 显示名 falls back to
                            // the login name, and rows with a blank login name are skipped.
                            teahidden = dr["登录名"].ToString().Trim();
                            teahname = dr["显示名"].ToString().Trim() == "" ? teahidden : dr["显示名"].ToString().Trim();
                            // The password from the sheet is stored only in its Helper.Encrypt
                            // form and overwrites the password of an existing user.
                            teahpwd = Helper.Encrypt(dr["密码"].ToString().Trim());
                            teahworkid = dr["员工号"].ToString().Trim();
                            teahdepartment = dr["部门"].ToString().Trim();
                            teahmail = dr["邮件"].ToString().Trim();
                            teahphone = dr["电话"].ToString().Trim();
                            //5.执行SQL脚本
                            if (teahidden != "")
                            {
                                // Insert-or-update keyed on username. The update overwrites the
                                // six other imported columns and leaves columns that are not in
                                // the sheet untouched.
                                cmd.CommandText = @" 
                        
                        if(not exists( select * from users_users where username=@username))
                        begin
                          insert into users_users(username,displayname,password,staffcode,department,email, tel )
                          values(@username , @displayname , @password , @staffcode , @department ,  @email , @tel) 
                       
                        end
                 
                  else
                       begin
                         update users_users set displayname=@displayname , password=@password , staffcode=@staffcode, department=@department ,  email=@email , tel=@tel  where username=@username
                      end ;
                      
                      ";
                                cmd.Parameters.AddWithValue("@username", teahidden);
                                cmd.Parameters.AddWithValue("@displayname", teahname);
                                cmd.Parameters.AddWithValue("@password", teahpwd + "");
                                cmd.Parameters.AddWithValue("@staffcode", teahworkid);
                                cmd.Parameters.AddWithValue("@department", teahdepartment);
                                cmd.Parameters.AddWithValue("@email", teahmail);
                                cmd.Parameters.AddWithValue("@tel", teahphone);
                                cmd.ExecuteNonQuery();
                                // Cleared because the next row reuses this command with the same
                                // parameter names.
                                cmd.Parameters.Clear();
                            }
                        }
                        conn.Close();
                        // After the message, the browser is sent to the user list page in the
                        // Dotnet admin area.
                        Helper.Result(this, "导入成功", "../../Dotnet/Admin/users_lists.aspx");
                    }
                    else
                    {
                        Helper.Result(this, "没有找到‘员工模板’工作表");
                    }
                }
            }
        }
    }
}
