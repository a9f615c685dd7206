/*
 * Imports voter accounts from an uploaded Excel sheet: the file is saved under temp with a
 * timestamp name, read into a table, checked for four required header columns, has its password
 * column encrypted in place, and is bulk copied into vote_users, optionally after the table is
 * emptied. The column pairs are filled in the click handler and read by BulkCopy, so BulkCopy
 * relies on that filling having run first.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;


namespace Vote.Admin
{
    public partial class Vote_Users_Imports : AdmBase
    {
        /// <summary>
        /// Each entry pairs a vote_users column name with the Excel header it is read from.
        /// </summary>
        List<string[]> list = new List<string[]>();

        protected void Page_Load(object sender, EventArgs e)
        {

        }
        protected void btnUpload_Click(object sender, EventArgs e)
        {
            list.Add(new string[] { "username", "姓名" });
            list.Add(new string[] { "staffcode", "员工号" });
            list.Add(new string[] { "dept", "部门" });
            list.Add(new string[] { "pwd", "密码" });

            // Only the file name's extension is checked, in lower case, so ".XLSX" is accepted
            // too.
            string ext = System.IO.Path.GetExtension(fudExcel.PostedFile.FileName).ToLower();
            if (ext != ".xls" && ext != ".xlsx")
            {
                Helper.Result(this, "上传文件扩展必须是(xls/xlsx)文件！");
                return;
            }
            string newfile = "../temp/" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ext;
            fudExcel.SaveAs(Server.MapPath(newfile));

            System.Data.DataTable dt = ExcelHelper.ExcelToTable(newfile);
            foreach (string[] col in list)
            {
                // Stops at the first missing header and names it in the message, before any row
                // changes or the table is emptied.
                if (!dt.Columns.Contains(col[1]))
                {
                    Helper.Result(this, "Excel缺少“" + col[1] + "”列");
                    return;
                }
            }
            // Each row's password cell is replaced with the result of Helper.Encrypt before the
            // copy.
            foreach (System.Data.DataRow row in dt.Rows)
                row["密码"] = Helper.Encrypt(row["密码"].ToString());

            // Truncation only happens after every header check has passed, and before the copy.
            if (cb_del.Checked)
            {
                DBHelper.Instance.ExeNonquery(" truncate table vote_users ");
            }


            BulkCopy("vote_users", dt);
            Helper.Result(this, "导入成功");
        }
        /// <summary>
        /// 批量导入
        /// </summary>

        public void BulkCopy(string strTableName, System.Data.DataTable dtData)
        {
            string strConn = Helper.GetCon("connectionString");
            // Only the four mapped columns are written, so any other Excel columns are ignored.
            using (SqlBulkCopy bulkCopy = new SqlBulkCopy(strConn, SqlBulkCopyOptions.KeepIdentity))
            {
                bulkCopy.DestinationTableName = strTableName;
                //第一个参数是指EXCEL里的 列名  第2个参数是指目标SQL数据表的 列名。    
                for (int i = 0; i < list.Count; i++)
                    bulkCopy.ColumnMappings.Add(list[i][1], list[i][0]);
                bulkCopy.WriteToServer(dtData);
                bulkCopy.Close();

            }

        }

    }
}
