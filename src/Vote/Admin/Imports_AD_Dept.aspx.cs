/*
 * Imports department names from Active Directory. It takes the Department of every user returned
 * by ADHelper.SearchAdUsers and removes duplicates regardless of case with DeptComparer. Each
 * remaining name is inserted into users_dept with parentid 0 unless it is already there. One
 * command object is reused for every name, and its parameters are cleared between runs.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;

using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.DirectoryServices;
using Vote;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;

namespace Vote.Admin
{
    public partial class Imports_AD_Dept : AdmBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected void btn_import_Click(object sender, EventArgs e)
        {
             var users = ADHelper.SearchAdUsers("");
             List<Dept> Depts = new List<Dept>();

             foreach (var item in users)
             {
                 Depts.Add(new Dept(item.Department));
             }

             // Distinct keeps the first spelling it meets, so "Sales" and "SALES" give a single
             // "Sales"; all null names count as equal and collapse into one entry.
             IEnumerable<Dept> deptcoll = Depts.Distinct(new DeptComparer());


            SqlConnection conn = new SqlConnection(Helper.GetCon());
            SqlCommand cmdupd = new SqlCommand();
            cmdupd.Connection = conn;
            cmdupd.CommandTimeout = 900;
            conn.Open();
            foreach (var item in deptcoll)
            {
                // The existence check is in the SQL, so running the import again does not create
                // duplicate rows.
                cmdupd.CommandText = @" 
                if(not exists( select * from users_dept where catname=@catname ))
                begin  
                   INSERT INTO users_dept(catname,parentid)
                   values(@catname,0) 
                end 
               ";
                cmdupd.Parameters.AddWithValue("@catname", item.Name);
                cmdupd.ExecuteNonQuery();
                // Clearing is needed because the same command is reused; without it the next
                // AddWithValue would add a second @catname.
                cmdupd.Parameters.Clear();

            }
            conn.Close();
            Helper.Result(this, "操作成功，重新打开‘部门管理’链接可以看到效果");

        }

    }


    /// <summary>
    /// DeptComparer treats two departments as equal when their names match ordinally, ignoring
    /// case; GetHashCode uses the same OrdinalIgnoreCase comparer so that equal names always give
    /// equal hashes, and a null name hashes to 0.
    /// </summary>
    class DeptComparer : IEqualityComparer<Dept>
    {
        public bool Equals(Dept x, Dept y)
        {
            return string.Equals(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
        }
        public int GetHashCode(Dept dept)
        {
            int hCode = dept.Name==null ?0: StringComparer.OrdinalIgnoreCase.GetHashCode(dept.Name);
            return hCode;
        }
    }

    /// <summary>
    /// Dept is a simple holder for one department name, used with DeptComparer.
    /// </summary>
    public class Dept
    {
        private string _Name;
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public Dept(string name)
        {
            this.Name = name;
        }

    }

}
