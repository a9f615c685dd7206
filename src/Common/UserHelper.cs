/*
 * Exposes the logged-in user's database row, looked up by the authenticated name and kept in
 * HttpContext.Items for the rest of the request. Unauthenticated requests, and names with no
 * matching row, give 0, empty strings and no roles. Role checks read the membership string from
 * UsersHelper.GetUserRolesString.
 */
using System.Data;
using System.Data.SqlClient;
using System.Web;

/// <summary>
/// 当前登录用户（表单验证的登录名对应 users_users.username）
/// </summary>
public class UserHelper
{
    private static DataRow Current
    {
        get
        {
            HttpContext ctx = HttpContext.Current;
            if (ctx == null || ctx.User == null || !ctx.User.Identity.IsAuthenticated)
                return null;
            // 每个请求只读一次（GetUserId、GetUserName、IsInRole 都用到）
            if (!ctx.Items.Contains("UserHelper.Current"))
            {
                DataTable t = Vote.DBHelper.Instance.ExeDataSet("select * from users_users where username=@username", new SqlParameter[] { new SqlParameter("@username", ctx.User.Identity.Name) }).Tables[0];
                ctx.Items["UserHelper.Current"] = t.Rows.Count > 0 ? t.Rows[0] : null;
            }
            return ctx.Items["UserHelper.Current"] as DataRow;
        }
    }

    private static string Field(string name)
    {
        DataRow row = Current;
        return row == null ? "" : row[name].ToString();
    }

    public static int GetUserId
    {
        // Current is read twice here, but the row comes from the per-request cache, so only one
        // query runs.
        get { return Current == null ? 0 : System.Convert.ToInt32(Current["uid"]); }
    }

    public static string GetUserName
    {
        get { return Field("username"); }
    }

    public static string GetLoginName
    {
        get { return Field("username"); }
    }

    public static string GetDeptname
    {
        get { return Field("department"); }
    }

    public static bool IsInRole(string role)
    {
        if (GetUserId <= 0)
            return false;
        // Every role name in the list ends with ";", and the leading ";" makes each one ";name;".
        // So "admin" cannot match "superadmin". The comparison ignores case.
        string roles = ";" + UsersHelper.GetUserRolesString(GetUserId).ToLower();
        return roles.Contains(";" + role.ToLower() + ";");
    }

    public static bool IsInAnyRoles(string roles)
    {
        // Commas or semicolons separate names, and empty parts are ignored: "a, b;" checks "a" and
        // "b".
        foreach (string role in roles.Split(',', ';'))
        {
            if (role.Trim() != "" && IsInRole(role.Trim()))
                return true;
        }
        return false;
    }
}
