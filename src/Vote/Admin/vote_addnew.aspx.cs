/*
 * Creates or edits a vote_subject row. Without an id query value the form starts with defaults and
 * saving inserts a row; with an id, Page_Load fills the fields from that row and saving updates
 * it. The category list is bound from vote_category before the fields are filled, so the saved
 * catid can be selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data;
using System.Data.SqlClient;

using DNTCommon;



namespace Vote.Admin
{
    public partial class Vote_Addnew : System.Web.UI.Page
    {
        String id = "0";
        protected void Page_Load(object sender, EventArgs e)
        {
             // id is null when the query lacks it, and Button1_Click uses that null to choose the
             // insert.
             id = Request.QueryString["id"];
            if (!Page.IsPostBack)
            {

               

                    //绑定分类
                ddl_category.DataSource = DBHelper.Instance.ExeDataSet(" select * from vote_category order by orderid asc  ");
                ddl_category.DataTextField = "name";
                ddl_category.DataValueField = "id";
                ddl_category.DataBind();

                if (String.IsNullOrEmpty(id))
                {
                    rbl_voteby.SelectedIndex = 0;
                    rbl_theme.SelectedValue = "1";
                    btn_add.Text = "添加";
                }
                else
                {
                    this.Page.Title = "修改投票";

                    btn_add.Text="修改";
                    try
                    {
                        // int.Parse throws for a non-numeric id and Rows[0] throws when no row
                        // matches; after either, the form keeps the fields set before the failure.
                        DataRow dr = DBHelper.Instance.ExeDataSet(" select * from vote_subject where id=" + int.Parse(id)).Tables[0].Rows[0];
                        txt_votename.Text = dr["votename"].ToString();
                        txt_start.Text = DateTime.Parse(dr["starttime"].ToString()).ToString("yyyy-MM-dd");
                        txt_end.Text = DateTime.Parse(dr["endtime"].ToString()).ToString("yyyy-MM-dd");
                        rbl_voteby.Items.FindByValue(dr["voteby"].ToString()).Selected = true;
                        txt_counts.Text = dr["counts"].ToString();

                        txt_law.Text = dr["law"].ToString();

                        // The stored maxperperson goes into both boxes, because which box is used
                        // depends on the vote method.
                        txt_timeduring.Text = txt_maxperperson.Text = dr["maxperperson"].ToString();

                        ddl_category.Items.FindByValue(dr["catid"].ToString()).Selected = true;
                        rbl_theme.SelectedValue = dr["theme"].ToString();


                      
                    }
                    catch { }
                }

            }

         
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            string _sql = "";
            int maxperperson = 0;

            // For cookie or votebyip voting the value comes from txt_timeduring, which must then
            // hold an integer. For other methods an empty txt_maxperperson gives 0.
            if (rbl_voteby.SelectedItem.Value == "cookie" || rbl_voteby.SelectedItem.Value == "votebyip")
            {
                maxperperson = int.Parse(txt_timeduring.Text);
            }
            else
            {

                if (txt_maxperperson.Text != "")
                {

                    maxperperson = int.Parse(txt_maxperperson.Text);
                }
            }


            if (id != null)
            {
                _sql = " update vote_subject set votename=@votename,catid=@catid, starttime=@starttime, endtime=@endtime, voteby=@voteby,commset=@commset,counts=@counts, law=@law, maxperperson=@maxperperson, theme=@theme  where id=@id ";
            }
            else
            {
                // id is set to 0 so that the @id parameter has a value, although the insert
                // statement does not use it.
                id = "0";
                _sql = " insert into vote_subject(votename,catid,starttime,endtime,voteby,commset,counts,law,maxperperson, theme) values(@votename,@catid,@starttime,@endtime,@voteby,@commset,@counts,@law,@maxperperson, @theme) ";

            }

            SqlParameter[] prams={
                                   new SqlParameter( "@votename" ,txt_votename.Text )
                                    ,new SqlParameter("@catid" ,ddl_category.SelectedItem.Value)
                                    ,new SqlParameter("@starttime" ,txt_start.Text=="" ? "1900-1-1" : txt_start.Text )
                                    ,new SqlParameter("@endtime",txt_end.Text=="" ? "1900-1-1" :  txt_end.Text )
                                    ,new SqlParameter("@voteby",rbl_voteby.SelectedItem.Value)
                                    ,new SqlParameter("@commset","")
                                    ,new SqlParameter("@counts" ,txt_counts.Text)
                                   
                                    ,new SqlParameter("@law" ,txt_law.Text)
                                    ,new SqlParameter("@maxperperson",maxperperson)
                                    ,new SqlParameter("@theme",rbl_theme.SelectedValue)
                                  
                                    ,new SqlParameter("@id",id)
                                   
                                   
                                 };

             DBHelper.Instance.ExeNonquery(_sql, prams);

             // Removes the cache entry keyed by vote_ plus the query id; after an insert nothing
             // follows the underscore.
             Cache.Remove("vote_" + Request.QueryString["id"]);

             Helper.Result(this, "操作成功", "Vote_Lists.aspx");
        }
    }
}
