/*
 * Manages the user, role-membership, role and department tables with parameterised SQL through
 * DBHelper. Passwords are stored as Helper.Encrypt hashes. Role and department lists come through
 * Helper.GetCache, so they can be up to 30 minutes old.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI.WebControls;

/// <summary>
/// 用户、角色、部门
/// </summary>
public class UsersHelper
{
    private static SqlParameter P(string name, object value)
    {
        // A null value would leave the parameter unsupplied and the command would fail, so nulls
        // are stored as empty text instead.
        return new SqlParameter(name, value ?? "");
    }

    public static DataTable GetUserInfoById(int uid)
    {
        return Vote.DBHelper.Instance.ExeDataSet("select * from users_users where uid=@uid", new SqlParameter[] { new SqlParameter("@uid", uid) }).Tables[0];
    }

    /// <summary>
    /// 添加用户，返回新 uid；用户名已存在时返回 0
    /// </summary>
    public static int AddUser(string username, string password, string displayname, string office, string fax, string tel, string email, string department, string avtor, string sex, string title, string staffcode, string intro, string mobile, string company)
    {
        SqlParameter[] parms = { P("@username", username), P("@password", Helper.Encrypt(password)), P("@displayname", displayname), P("@office", office), P("@fax", fax), P("@tel", tel), P("@email", email), P("@department", department), P("@avtor", avtor), P("@sex", sex), P("@title", title), P("@staffcode", staffcode), P("@intro", intro), P("@mobile", mobile), P("@company", company) };
        // The existence check and the insert run in one batch that returns exactly one value: the
        // new uid, or 0 when the name is taken. ExeScalar returns it as the first column of the
        // first row.
        string sql = @"
if(not exists(select * from users_users where username=@username))
begin
  insert into users_users(username,password,displayname,office,fax,tel,email,department,avtor,sex,title,staffcode,intro,mobile,company)
  values(@username,@password,@displayname,@office,@fax,@tel,@email,@department,@avtor,@sex,@title,@staffcode,@intro,@mobile,@company)
  select uid from users_users where username=@username
end
else
begin
  select 0
end";
        return Convert.ToInt32(Vote.DBHelper.Instance.ExeScalar(sql, parms));
    }

    /// <summary>
    /// 修改用户；密码、公司只在填写时修改
    /// </summary>
    public static void UpdateUser(int uid, string username, string password, string email, string department, string displayname, string tel, string fax, string office, string title, string staffcode, string avtor, string sex, string intro, string mobile, string company)
    {
        string sql = " update users_users set username=@username, email=@email, department=@department, displayname=@displayname, tel=@tel, fax=@fax, office=@office, title=@title, staffcode=@staffcode, avtor=@avtor, sex=@sex, intro=@intro, mobile=@mobile";
        // An empty password or company leaves that column unchanged. Their parameters are still
        // added and simply go unused; Encrypt accepts null.
        if (!string.IsNullOrEmpty(password))
            sql += ", password=@password";
        if (!string.IsNullOrEmpty(company))
            sql += ", company=@company";
        sql += " where uid=@uid";
        SqlParameter[] parms = { new SqlParameter("@uid", uid), P("@username", username), P("@password", Helper.Encrypt(password)), P("@email", email), P("@department", department), P("@displayname", displayname), P("@tel", tel), P("@fax", fax), P("@office", office), P("@title", title), P("@staffcode", staffcode), P("@avtor", avtor), P("@sex", sex), P("@intro", intro), P("@mobile", mobile), P("@company", company) };
        Vote.DBHelper.Instance.ExeNonquery(sql, parms);
    }

    public static void DeleteUser(int uid)
    {
        // Memberships are deleted before the user row, in the same batch, so no memberships remain
        // for a removed uid.
        Vote.DBHelper.Instance.ExeNonquery(" delete from users_usersinroles where uid=@uid; delete from users_users where uid=@uid ", new SqlParameter[] { new SqlParameter("@uid", uid) });
    }

    public static DataTable GetAllRoles()
    {
        return ((DataSet)Helper.GetCache("role", " select * from users_roles order by rolename asc ")).Tables[0];
    }

    public static string GetUserRolesString(int uid)
    {
        string roles = "";
        using (SqlDataReader dr = Vote.DBHelper.Instance.ExeDataReader(" select rolename from users_usersinroles where uid=@uid order by rolename asc ", new SqlParameter[] { new SqlParameter("@uid", uid) }))
        {
            while (dr.Read())
                roles += dr["rolename"] + ";";
        }
        return roles;
    }

    public static void UpdateUserRoles(int uid, string[] roles)
    {
        System.Collections.Generic.List<SqlParameter> parms = new System.Collections.Generic.List<SqlParameter>();
        parms.Add(new SqlParameter("@uid", uid));
        // Existing memberships are removed first, so the array replaces the whole set, and an
        // empty array clears all roles. Parameters are numbered by array index, so skipped empty
        // entries leave gaps such as @role0, @role2.
        string sql = " delete from users_usersinroles where uid=@uid; ";
        for (int i = 0; i < roles.Length; i++)
        {
            if (roles[i] == "")
                continue;
            sql += " insert into users_usersinroles(uid,rolename) values(@uid,@role" + i + "); ";
            parms.Add(new SqlParameter("@role" + i, roles[i]));
        }
        Vote.DBHelper.Instance.ExeNonquery(sql, parms.ToArray());
    }

    public static void BindDept(DropDownList ddl, bool withAll)
    {
        // Shares the "dept" cache entry with any other caller using that key. Each department name
        // serves as both the item text and value.
        DataSet ds = (DataSet)Helper.GetCache("dept", " select catname from users_dept order by orderid asc, id asc ");
        ddl.Items.Clear();
        // withAll adds a leading item with an empty value.
        if (withAll)
            ddl.Items.Add(new ListItem("全部", ""));
        foreach (DataRow dr in ds.Tables[0].Rows)
            ddl.Items.Add(new ListItem(dr["catname"].ToString(), dr["catname"].ToString()));
    }
}
