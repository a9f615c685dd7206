/*
 * Collects the Department of every user returned by ADHelper.SearchAdUsers(""), removes duplicates
 * that differ only in letter case, and inserts each remaining name into users_dept as a top-level
 * row with parentid 0, unless a row with that catname already exists. Dept wraps a name so that
 * LINQ Distinct can use DeptComparer. Existing departments are not changed or removed, and one
 * open connection with one reused command serves every insert.
 */
namespace Dotnet.Admin
{
    using System;
    using System.Collections;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;
    using System.Data.SqlClient;
    using System.Collections.Generic;
    using System.Linq;
  
    public partial class Users_Imports_AD_Dept : AdmBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected void btn_import_Click(object sender, EventArgs e)
        {
            List<ADUserInfo> ad_list = ADHelper.SearchAdUsers("");
            List<Dept> deptlist = new List<Dept>();
            foreach (ADUserInfo user in ad_list)
            {
                deptlist.Add(new Dept(user.Department));
            }
            // Distinct keeps the first Dept of each case-insensitive group, so "Sales" and "SALES"
            // give one insert, spelled as the first one seen.
            IEnumerable<Dept> powerDistinctlist = deptlist.Distinct(new DeptComparer());
            SqlConnection conn = new SqlConnection(Helper.GetCon());
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = conn;
            // The 900-second timeout applies to each execution of the command, which is reused for
            // every department.
            cmd.CommandTimeout = 900;
            conn.Open();
            foreach (Dept d in powerDistinctlist)
            {
                 // The existence check runs in SQL, so running the import again adds only
                 // departments that are not yet present.
                 cmd.CommandText = @" 
                if(not exists( select * from users_dept where catname=@catname ))
                begin  
                   INSERT INTO users_dept(catname,parentid)
                   values(@catname,0) 
                end 
               ";
                cmd.Parameters.AddWithValue("@catname", d.Name);
                cmd.ExecuteNonQuery();
                // The command is reused on the next pass, so without this it would carry two
                // @catname parameters.
                cmd.Parameters.Clear();
            }
            conn.Close();
            Helper.Result(this, "操作成功，重新打开‘部门管理’链接可以看到效果");
        }
    }

   

    /// <summary>
    /// Holds one department name so the list of names can be deduplicated with DeptComparer.
    /// </summary>
    public class Dept
    {
        private string _name;

        public string Name { get { return _name; } set { _name = value; } }

        public Dept(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// Compares Dept by Name, ordinal and ignoring case. Equals and GetHashCode use the same rule,
    /// so equal names always get equal hashes; two null names count as equal, and a null name
    /// hashes to 0.
    /// </summary>
    internal class DeptComparer : IEqualityComparer<Dept>
    {
        public bool Equals(Dept x, Dept y)
        {
            return string.Equals(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(Dept dept)
        {
            int hashDeptName = dept.Name == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(dept.Name);
            return hashDeptName;
        }
    }

}
