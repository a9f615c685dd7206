/*
 * Takes an uploaded Excel workbook, saves it under the application's temp folder, and checks
 * through OLE DB for a worksheet named 员工年休假病假. Each row of that sheet becomes an insert-or-update
 * on leave_data, keyed on the pair of login name and staff code. Leave given in days is stored as
 * minutes, at 8 hours of 60 minutes per day. All row statements are joined into one SQL batch and
 * run in a single call, and then the saved upload is deleted.
 */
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
using Vote;
using System.Data.SqlClient;

namespace Appleave.AppLeave
{
    public partial class ImportData :AdmBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected void btnUpload_Click(object sender, EventArgs e)
        {
            #region 保存excel

            // An empty FileName means nothing was chosen, so the handler stops before anything is
            // written to disk.
            if (string.IsNullOrEmpty(fudExcel.FileName))
            {
                Helper.Result(this, "请选择上传文件！");
                return;
            }

            // GetExtension keeps the dot and the original case, so the check below is
            // case-sensitive: a name ending in .XLS gives ".XLS" and is rejected.
            string strFileName = Path.GetExtension(fudExcel.FileName); //获取文件的类型
            if (strFileName != ".xls" && strFileName != ".xlsx")
            {
                Helper.Result(this, "上传文件扩展必须是(xls/xlsx)文件！");
                return;
            }
            string pathSave = "";
            string tempdir = AppHelper.GetAppPath() + "temp/";
            string serverPath = Server.MapPath(tempdir);
            // The yyyyMMddHHmmss prefix keeps two uploads of the same file from overwriting each
            // other unless they arrive within the same second.
            string filename = DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetFileName(fudExcel.FileName);
            pathSave = serverPath + filename;//构建文件保存路径及文件名
            fudExcel.SaveAs(pathSave); //根据路径保存文件

            #endregion

            #region 读取Excel数据
            bool blHaveSheetName = false; //工作表名称是否存在
            DataTable dtTable = new DataTable();
            string sheetname = "员工年休假病假$";
            string strCon = "";
            // The .xls format uses the Jet 4.0 provider with Excel 8.0, and the only other
            // extension that gets this far, .xlsx, uses ACE 12.0; HDR=YES turns the first sheet
            // row into column names, which the row["..."] lookups below depend on.
            if (pathSave.ToLower().EndsWith(".xls"))
            {
                strCon = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source='" + pathSave + "';Extended Properties='Excel 8.0;HDR=YES' ";
            }
            else
            {
                strCon = "Provider=Microsoft.Ace.OleDb.12.0;Data Source='" + pathSave + "';Extended Properties='Excel 12.0;HDR=YES' ";
            }

            OleDbConnection oleCon = new OleDbConnection(strCon);//创建数据连接
            oleCon.Open();   //打开链接
            // Restricting the schema query to "TABLE" lists the worksheets; column 2 is
            // TABLE_NAME, and the provider reports sheet names with a trailing $, which is why
            // sheetname ends in $.
            DataTable dtSheetName = oleCon.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });

            oleCon.Close(); //关闭链接

            if (dtSheetName.Rows.Count > 0)
            {
                foreach (DataRow row in dtSheetName.Rows)
                {
                    // Exact, case-sensitive match on the sheet name; the first match ends the
                    // search.
                    if (row[2].ToString() == sheetname)
                    {
                        blHaveSheetName = true;
                        break;
                    }
                }
            }

            string name = "";
            int annual = 0;
            int sick=0;
            int year = 0;

            string staffcode = "";
            string sql = "";

            if (blHaveSheetName)
            {
                // Given a connection string, the adapter opens and closes its own connection.
                OleDbDataAdapter oleDA = new OleDbDataAdapter("select * from [" + sheetname + "]", strCon);
                oleDA.Fill(dtTable);
                foreach (DataRow row in dtTable.Rows)
                {

                   
                    // Doubling single quotes lets the name sit inside the quoted SQL literals
                    // built below.
                    name = row["登录名"].ToString().Replace("'", "''");
                    // Resetting per row means a cell that fails to parse stores 0 rather than the
                    // previous row's value.
                    annual = 0;
                    sick = 0;
                    year = 0;

                    try
                    {
                        // Converts days to minutes, for example 1.5 days → 8 × 60 × 1.5 = 720; a
                        // blank or non-numeric cell throws, the throw is swallowed, and annual
                        // stays 0.
                        annual = Convert.ToInt32(8 * 60 * float.Parse(row["年休假天数"].ToString()));
                    }
                    catch
                    {
                       
                    }


                    try
                    {
                        sick = Convert.ToInt32(8 * 60 * float.Parse(row["病假天数"].ToString()));
                    }
                    catch
                    {

                    }

                    try
                    {
                        // A year that does not parse as an integer is stored as 0.
                        year = int.Parse(row["所属年份"].ToString());
                    }
                    catch
                    {
                    }

                    staffcode = row["员工号"].ToString().Replace("'", "''");
                      

                    // Rows with an empty login name add nothing to the batch.
                    if (name != "")
                    {
                       
                        // Each row appends its own if-not-exists insert / else update block,
                        // matching on both username and staffcode; the numeric values go in
                        // unquoted.
                        sql += @"
                        
                        if(not exists( select * from leave_data where username='" + name + "' and staffcode='"+ staffcode +"'))"+
                        @"
                        begin
                          insert into leave_data(username,annualhours,sickhours,year, staffcode)
                          values('" + name + "' , " + annual + " , " + sick + " , " + year + ", '" + staffcode + @"')
                        end
                         else
                       begin
                        update leave_data set annualhours=" + annual + " , sickhours=" + sick + " , year=" + year + @"  where username='" + name + "' and  staffcode='"+ staffcode +@"'
                      end ;
                      
                       ";

                        
                    
                    }
                }

                // If no row had a name, sql stays empty, so nothing runs and no success message is
                // shown.
                if (sql != "")
                {
                    Vote.DBHelper.Instance.ExeNonquery(sql);
                    Helper.Result(this, "操作成功");

                }

            }
            else
            {
                // When the sheet is missing, no data is read and only this message is shown.
                Helper.Result(this, "没有找到《员工年休假病假》工作表");
            }

            #endregion
            

            // Reached on both the sheet-found and the sheet-missing paths.
            File.Delete(pathSave); //删除上传文件
        }
    }
}
