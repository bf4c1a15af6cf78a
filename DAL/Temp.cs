/*
 * Data access for TempInfo rows, each a question with a title, a question type and up to four
 * option texts, each paired with an integer score. Every method builds parameterized SQL and runs
 * it through SQLHelper, mostly within a transaction the caller passes in as an object.
 * BatchDeleteTemp runs without that transaction, and GetList hands its query to Tools.GetPagerList
 * for paging. Update and Delete only touch rows whose CreateUserID equals the current session
 * user, while the readers and the existence checks match rows from any creator. ExistsUserAnswer
 * checks the UserAnswer table instead, by TempID.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Model;
using Utility;

namespace DAL
{
    /// <summary>
    /// Temp管理
    /// </summary>
    public class Temp
    {
        #region 存在性
        /// <returns>是否存在</returns>
        public bool Exists(object tran, string objType, string titleText)
        {
            // The pair ObjType plus TitleText is the lookup key shared with GetModelByTitleText
            // and GetTempID.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(1) from TempInfo");
            strSql.Append(" where");
            strSql.Append(" ObjType = @ObjType");
            strSql.Append(" and TitleText = @TitleText");
            SqlParameter[] parameters = { 
					       new SqlParameter("@ObjType",SqlDbType.VarChar,30),            
                           new SqlParameter("@TitleText",SqlDbType.VarChar,300)            
			};
            parameters[0].Value = objType;
            parameters[1].Value = titleText;
            object obj = SQLHelper.ExecuteScalar((SqlTransaction)tran, strSql.ToString(), parameters);
            // The count comes back as a scalar; only the text "0" means absent, and any other
            // count, including several duplicates, means present.
            return (obj.ToString() == "0" ? false : true);
        }

        /// <returns>是否存在</returns>
        public bool ExistsUserAnswer(object tran, string tempId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(1) from UserAnswer");
            strSql.Append(" where");
            strSql.Append(" TempID = @TempID");
            SqlParameter[] parameters = { 
					       new SqlParameter("@TempID",SqlDbType.Int,4)            
			};
            // tempId is a string bound to an Int parameter, so text that cannot convert to an
            // integer fails when the command runs.
            parameters[0].Value = tempId;
            object obj = SQLHelper.ExecuteScalar((SqlTransaction)tran, strSql.ToString(), parameters);
            return (obj.ToString() == "0" ? false : true);
        }
        #endregion
        #region 增加
        /// <summary>
        /// 增加一个数据
        /// </summary>
        public bool Add(object tran, TempInfo model)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into TempInfo(");
            // TempID is not in the column list, so the inserted row's TempID is not supplied by
            // this method.
            strSql.Append("ObjType,TitleText,QuesType,Opt1,Sco1,Opt2,Sco2,Opt3,Sco3,Opt4,Sco4,CreateUserID,CreateDate");
            strSql.Append(") values (");
            strSql.Append("@ObjType,@TitleText,@QuesType,@Opt1,@Sco1,@Opt2,@Sco2,@Opt3,@Sco3,@Opt4,@Sco4,@CreateUserID,@CreateDate");
            strSql.Append(") ");
            SqlParameter[] parameters = {
					new SqlParameter("@ObjType", SqlDbType.VarChar,30),
					new SqlParameter("@TitleText", SqlDbType.VarChar,300),
					new SqlParameter("@QuesType", SqlDbType.VarChar,30),
					new SqlParameter("@Opt1", SqlDbType.VarChar,100),
                    new SqlParameter("@Sco1", SqlDbType.Int,4),
					new SqlParameter("@Opt2", SqlDbType.VarChar,100),
                    new SqlParameter("@Sco2", SqlDbType.Int,4),
					new SqlParameter("@Opt3", SqlDbType.VarChar,100),
                    new SqlParameter("@Sco3", SqlDbType.Int,4),
					new SqlParameter("@Opt4", SqlDbType.VarChar,100),
                    new SqlParameter("@Sco4", SqlDbType.Int,4),
					new SqlParameter("@CreateUserID", SqlDbType.Int,4),
					new SqlParameter("@CreateDate", SqlDbType.Date,3)
					};
            parameters[0].Value = model.ObjType;
            parameters[1].Value = model.TitleText;
            parameters[2].Value = model.QuesType;
            parameters[3].Value = model.Opt1;
            parameters[4].Value = model.Sco1;
            parameters[5].Value = model.Opt2;
            parameters[6].Value = model.Sco2;
            parameters[7].Value = model.Opt3;
            parameters[8].Value = model.Sco3;
            parameters[9].Value = model.Opt4;
            parameters[10].Value = model.Sco4;
            // Unlike Update and Delete, the creator comes from the model rather than the session,
            // so callers must fill CreateUserID themselves.
            parameters[11].Value = model.CreateUserID;
            // The parameter type is Date, so any time of day in CreateDate is not kept.
            parameters[12].Value = model.CreateDate;
            int rows = SQLHelper.ExecuteNonQuery((SqlTransaction)tran, strSql.ToString(), parameters);
            if (rows > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion
        #region 更新
        /// <summary>
        /// 更新一条数据
        /// </summary>
        public bool Update(object tran, TempInfo model)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update TempInfo set ");
            strSql.Append("ObjType=@ObjType,");
            strSql.Append("TitleText=@TitleText,");
            strSql.Append("QuesType=@QuesType,");
            strSql.Append("Opt1=@Opt1,");
            strSql.Append("Sco1=@Sco1,");
            strSql.Append("Opt2=@Opt2,");
            strSql.Append("Sco2=@Sco2,");
            strSql.Append("Opt3=@Opt3,");
            strSql.Append("Sco3=@Sco3,");
            strSql.Append("Opt4=@Opt4,");
            strSql.Append("Sco4=@Sco4");
            // Creator and creation date are not in the SET list, so an update never changes who
            // owns the row or when it was made. A row owned by another user matches nothing and
            // the method returns false.
            strSql.Append(" where TempID=@TempID and CreateUserID=@CreateUserID");
            SqlParameter[] parameters = {
					new SqlParameter("@TempID", SqlDbType.Int,4),
					new SqlParameter("@ObjType", SqlDbType.VarChar,30),
					new SqlParameter("@TitleText", SqlDbType.VarChar,300),
					new SqlParameter("@QuesType", SqlDbType.VarChar,30),
					new SqlParameter("@Opt1", SqlDbType.VarChar,100),
                    new SqlParameter("@Sco1", SqlDbType.Int,4),
					new SqlParameter("@Opt2", SqlDbType.VarChar,100),
                    new SqlParameter("@Sco2", SqlDbType.Int,4),
					new SqlParameter("@Opt3", SqlDbType.VarChar,100),
                    new SqlParameter("@Sco3", SqlDbType.Int,4),
					new SqlParameter("@Opt4", SqlDbType.VarChar,100),
                    new SqlParameter("@Sco4", SqlDbType.Int,4),
					new SqlParameter("@CreateUserID", SqlDbType.Int,4)
			};
            parameters[0].Value = model.TempID;
            parameters[1].Value = model.ObjType;
            parameters[2].Value = model.TitleText;
            parameters[3].Value = model.QuesType;
            parameters[4].Value = model.Opt1;
            parameters[5].Value = model.Sco1;
            parameters[6].Value = model.Opt2;
            parameters[7].Value = model.Sco2;
            parameters[8].Value = model.Opt3;
            parameters[9].Value = model.Sco3;
            parameters[10].Value = model.Opt4;
            parameters[11].Value = model.Sco4;
            // The owner check uses the session user, not model.CreateUserID, so the model's value
            // is ignored here.
            parameters[12].Value = Convert.ToInt32(SessionInfo.UserID);
            int rows = SQLHelper.ExecuteNonQuery((SqlTransaction)tran, strSql.ToString(), parameters);
            if (rows > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion
        #region  删除
        public bool Delete(object tran, int tempId)
        {

            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from TempInfo ");
            // Deleting by id alone is not enough: the row must also belong to the session user,
            // otherwise zero rows are affected and false is returned.
            strSql.Append(" where TempID=@TempID and CreateUserID=@CreateUserID");
            SqlParameter[] parameters = {
					new SqlParameter("@TempID", SqlDbType.Int,4),
					new SqlParameter("@CreateUserID", SqlDbType.Int,4)			};
            parameters[0].Value = tempId;
            parameters[1].Value = Convert.ToInt32(SessionInfo.UserID);
            int rows = SQLHelper.ExecuteNonQuery((SqlTransaction)tran, strSql.ToString(), parameters);
            if (rows > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 批量删除
        /// </summary>
        public bool BatchDeleteTemp(string ids)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from TempInfo ");
            // Both the column value and the list are wrapped in commas so that whole ids match.
            // For ids "3,15" the list becomes ",3,15,"; TempID 15 gives ",15," and is found, while
            // TempID 1 gives ",1," and is not, even though 1 appears inside 15. ltrim(str(...))
            // strips the padding str adds. Ids separated with spaces, such as "3, 15", miss the
            // 15.
            strSql.Append(" where charindex(','+ltrim(str(TempID))+',',','+@IDS+',')>0 and CreateUserID=@CreateUserID");
            SqlParameter[] parameters = {
					new SqlParameter("@IDS", ids),
					new SqlParameter("@CreateUserID", Convert.ToInt32(SessionInfo.UserID))
                                     };
            // This overload takes no transaction, so the batch delete runs apart from any
            // transaction the other methods use.
            int rows = SQLHelper.ExecuteNonQuery(strSql.ToString(), parameters);
            if (rows > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion
        #region  详细
        public TempInfo GetModel(object tran, int tempId)
        {

            StringBuilder strSql = new StringBuilder();
            strSql.Append("select TempID,ObjType,TitleText,QuesType,Opt1,Sco1,Opt2,Sco2,Opt3,Sco3,Opt4,Sco4,CreateUserID,CreateDate ");
            strSql.Append(" from TempInfo");
            strSql.Append(" where TempID=@TempID");
            SqlParameter[] parameters = {
					new SqlParameter("@TempID", SqlDbType.Int,4)			};
            parameters[0].Value = tempId;

            TempInfo model = new TempInfo();
            DataSet ds = SQLHelper.GetDataSet((SqlTransaction)tran, strSql.ToString(), parameters);
            // The method returns null when no row has this TempID, and it does not filter by
            // creator.
            if (ds.Tables[0].Rows.Count > 0)
            {
                model.TempID = int.Parse(ds.Tables[0].Rows[0]["TempID"].ToString());
                model.ObjType = ds.Tables[0].Rows[0]["ObjType"].ToString();
                model.TitleText = ds.Tables[0].Rows[0]["TitleText"].ToString();
                model.QuesType = ds.Tables[0].Rows[0]["QuesType"].ToString();
                model.Opt1 = ds.Tables[0].Rows[0]["Opt1"].ToString();
                // A NULL score column turns into an empty string here and makes int.Parse throw,
                // so every one of the four scores must be stored.
                model.Sco1 = int.Parse(ds.Tables[0].Rows[0]["Sco1"].ToString());
                model.Opt2 = ds.Tables[0].Rows[0]["Opt2"].ToString();
                model.Sco2 = int.Parse(ds.Tables[0].Rows[0]["Sco2"].ToString());
                model.Opt3 = ds.Tables[0].Rows[0]["Opt3"].ToString();
                model.Sco3 = int.Parse(ds.Tables[0].Rows[0]["Sco3"].ToString());
                model.Opt4 = ds.Tables[0].Rows[0]["Opt4"].ToString();
                model.Sco4 = int.Parse(ds.Tables[0].Rows[0]["Sco4"].ToString());
                model.CreateUserID = int.Parse(ds.Tables[0].Rows[0]["CreateUserID"].ToString());
                // CreateDate goes through its string form and back with DateTime.Parse, so both
                // steps use the current culture's format.
                model.CreateDate = DateTime.Parse(ds.Tables[0].Rows[0]["CreateDate"].ToString());
                return model;
            }
            else
            {
                return null;
            }
        }
        #endregion
        #region  前一条、后一条
        /// <summary>
        /// 得到前一条项目信息
        /// </summary>
        public TempInfo GetPreModel(object tran, int tempId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select top 1 TempID,ObjType,TitleText,QuesType,Opt1,Sco1,Opt2,Sco2,Opt3,Sco3,Opt4,Sco4,CreateUserID,CreateDate ");
            strSql.Append(" from TempInfo");
            // Takes the largest TempID below the given one. With ids 5, 8 and 12 and tempId 8 it
            // returns 5, and it returns null for tempId 5. It does not filter by ObjType or
            // creator.
            strSql.Append(" where TempID<@TempID order by TempID DESC");
            SqlParameter[] parameters = {
					new SqlParameter("@TempID", SqlDbType.Int,4)			};
            parameters[0].Value = tempId;

            TempInfo model = new TempInfo();
            DataSet ds = SQLHelper.GetDataSet((SqlTransaction)tran, strSql.ToString(), parameters);
            if (ds.Tables[0].Rows.Count > 0)
            {
                model.TempID = int.Parse(ds.Tables[0].Rows[0]["TempID"].ToString());
                model.ObjType = ds.Tables[0].Rows[0]["ObjType"].ToString();
                model.TitleText = ds.Tables[0].Rows[0]["TitleText"].ToString();
                model.QuesType = ds.Tables[0].Rows[0]["QuesType"].ToString();
                model.Opt1 = ds.Tables[0].Rows[0]["Opt1"].ToString();
                model.Sco1 = int.Parse(ds.Tables[0].Rows[0]["Sco1"].ToString());
                model.Opt2 = ds.Tables[0].Rows[0]["Opt2"].ToString();
                model.Sco2 = int.Parse(ds.Tables[0].Rows[0]["Sco2"].ToString());
                model.Opt3 = ds.Tables[0].Rows[0]["Opt3"].ToString();
                model.Sco3 = int.Parse(ds.Tables[0].Rows[0]["Sco3"].ToString());
                model.Opt4 = ds.Tables[0].Rows[0]["Opt4"].ToString();
                model.Sco4 = int.Parse(ds.Tables[0].Rows[0]["Sco4"].ToString());
                model.CreateUserID = int.Parse(ds.Tables[0].Rows[0]["CreateUserID"].ToString());
                model.CreateDate = DateTime.Parse(ds.Tables[0].Rows[0]["CreateDate"].ToString());
                return model;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// 得到后一条项目信息
        /// </summary>
        public TempInfo GetNextModel(object tran, int tempId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select top 1 TempID,ObjType,TitleText,QuesType,Opt1,Sco1,Opt2,Sco2,Opt3,Sco3,Opt4,Sco4,CreateUserID,CreateDate ");
            strSql.Append(" from TempInfo");
            // This mirrors GetPreModel in the other direction: the smallest TempID above the given
            // one, so 8 gives 12 and 12 gives null.
            strSql.Append(" where TempID>@TempID order by TempID ASC");
            SqlParameter[] parameters = {
					new SqlParameter("@TempID", SqlDbType.Int,4)			};
            parameters[0].Value = tempId;

            TempInfo model = new TempInfo();
            DataSet ds = SQLHelper.GetDataSet((SqlTransaction)tran, strSql.ToString(), parameters);
            if (ds.Tables[0].Rows.Count > 0)
            {
                model.TempID = int.Parse(ds.Tables[0].Rows[0]["TempID"].ToString());
                model.ObjType = ds.Tables[0].Rows[0]["ObjType"].ToString();
                model.TitleText = ds.Tables[0].Rows[0]["TitleText"].ToString();
                model.QuesType = ds.Tables[0].Rows[0]["QuesType"].ToString();
                model.Opt1 = ds.Tables[0].Rows[0]["Opt1"].ToString();
                model.Sco1 = int.Parse(ds.Tables[0].Rows[0]["Sco1"].ToString());
                model.Opt2 = ds.Tables[0].Rows[0]["Opt2"].ToString();
                model.Sco2 = int.Parse(ds.Tables[0].Rows[0]["Sco2"].ToString());
                model.Opt3 = ds.Tables[0].Rows[0]["Opt3"].ToString();
                model.Sco3 = int.Parse(ds.Tables[0].Rows[0]["Sco3"].ToString());
                model.Opt4 = ds.Tables[0].Rows[0]["Opt4"].ToString();
                model.Sco4 = int.Parse(ds.Tables[0].Rows[0]["Sco4"].ToString());
                model.CreateUserID = int.Parse(ds.Tables[0].Rows[0]["CreateUserID"].ToString());
                model.CreateDate = DateTime.Parse(ds.Tables[0].Rows[0]["CreateDate"].ToString());
                return model;
            }
            else
            {
                return null;
            }
        }
        #endregion
        public TempInfo GetModelByTitleText(object tran, string objType, string titleText)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select TempID,ObjType,TitleText,QuesType,Opt1,Sco1,Opt2,Sco2,Opt3,Sco3,Opt4,Sco4,CreateUserID,CreateDate ");
            strSql.Append(" from TempInfo");
            strSql.Append(" where ObjType=@ObjType");
            // This uses the same key as Exists. With duplicate keys the first row the query
            // returns is mapped, since the query has no ORDER BY.
            strSql.Append(" and TitleText=@TitleText");
            SqlParameter[] parameters = {
					new SqlParameter("@ObjType", SqlDbType.VarChar, 30),
					new SqlParameter("@TitleText", SqlDbType.VarChar, 300)			};
            parameters[0].Value = objType;
            parameters[1].Value = titleText;

            TempInfo model = new TempInfo();
            DataSet ds = SQLHelper.GetDataSet((SqlTransaction)tran, strSql.ToString(), parameters);
            if (ds.Tables[0].Rows.Count > 0)
            {
                model.TempID = int.Parse(ds.Tables[0].Rows[0]["TempID"].ToString());
                model.ObjType = ds.Tables[0].Rows[0]["ObjType"].ToString();
                model.TitleText = ds.Tables[0].Rows[0]["TitleText"].ToString();
                model.QuesType = ds.Tables[0].Rows[0]["QuesType"].ToString();
                model.Opt1 = ds.Tables[0].Rows[0]["Opt1"].ToString();
                model.Sco1 = int.Parse(ds.Tables[0].Rows[0]["Sco1"].ToString());
                model.Opt2 = ds.Tables[0].Rows[0]["Opt2"].ToString();
                model.Sco2 = int.Parse(ds.Tables[0].Rows[0]["Sco2"].ToString());
                model.Opt3 = ds.Tables[0].Rows[0]["Opt3"].ToString();
                model.Sco3 = int.Parse(ds.Tables[0].Rows[0]["Sco3"].ToString());
                model.Opt4 = ds.Tables[0].Rows[0]["Opt4"].ToString();
                model.Sco4 = int.Parse(ds.Tables[0].Rows[0]["Sco4"].ToString());
                model.CreateUserID = int.Parse(ds.Tables[0].Rows[0]["CreateUserID"].ToString());
                model.CreateDate = DateTime.Parse(ds.Tables[0].Rows[0]["CreateDate"].ToString());
                return model;
            }
            else
            {
                return null;
            }
        }

        public int GetTempID(object tran, string objType, string titleText)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select TempID ");
            strSql.Append(" from TempInfo");
            strSql.Append(" where ObjType=@ObjType");
            strSql.Append(" and TitleText=@TitleText");
            SqlParameter[] parameters = {
					new SqlParameter("@ObjType", SqlDbType.VarChar, 30),
					new SqlParameter("@TitleText", SqlDbType.VarChar, 300)			};
            parameters[0].Value = objType;
            parameters[1].Value = titleText;

            DataSet ds = SQLHelper.GetDataSet((SqlTransaction)tran, strSql.ToString(), parameters);
            if (ds.Tables[0].Rows.Count > 0)
            {
                // Only the TempID column is read, so this avoids the int.Parse failures a NULL
                // score would cause in the full mappers.
                return int.Parse(ds.Tables[0].Rows[0]["TempID"].ToString());
            }
            else
            {
                // Zero stands for not found, so callers cannot tell a missing row from a row whose
                // TempID is 0.
                return 0;
            }
        }

        #region  GetList 列表绑定  DataTable
        public DataTable GetList(QueryInfo query)
        {
            DataTable dt = new DataTable();
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select a.TempID,a.ObjType,a.TitleText,a.QuesType,a.Opt1,a.Sco1,a.Opt2,a.Sco2,a.Opt3,a.Sco3,a.Opt4,a.Sco4,b.LoginID as CreateLoginID,a.CreateDate ");
            strSql.Append(" from TempInfo a left join UserInfo b on a.CreateUserID=b.UserID");
            // Starting with the always-true " 1=1" lets each optional filter be appended with "
            // and" without checking whether it is the first.
            string strWhere = " 1=1";
            List<SqlParameter> parameterList = new List<SqlParameter>();
            if (!string.IsNullOrEmpty(query.TempID))
            {
                // A supplied TempID excludes that row rather than selecting it, so the list shows
                // every other question.
                strWhere += " and a.TempID<>@TempID";
                parameterList.Add(new SqlParameter("@TempID", query.TempID));
            }
            // An empty key and the literal prompt text both mean no ObjType filter.
            if (!string.IsNullOrEmpty(query.Key) && query.Key != "请选择")
            {
                strWhere += " and a.ObjType=@ObjType";
                parameterList.Add(new SqlParameter("@ObjType", query.Key));
            }
            string strOrderBy = "TempID";
            string[] orderFields = { "TempID", "ObjType", "TitleText", "QuesType", "Opt1", "Sco1", "Opt2", "Sco2", "Opt3", "Sco3", "Opt4", "Sco4", "CreateLoginID", "CreateDate" };
            // The requested sort field is matched case-insensitively against a fixed whitelist,
            // and the whitelist's spelling is used, so raw user text never reaches the ORDER BY.
            // An unknown or empty field falls back to plain "TempID".
            string orderField = string.IsNullOrEmpty(query.OrderField) ? null : Array.Find(orderFields, f => string.Equals(f, query.OrderField.Trim(), StringComparison.OrdinalIgnoreCase));
            if (orderField != null)
            {
                // Only "desc" (any case, trimmed) sorts descending; any other value, including
                // null, becomes "asc". For OrderField " sco2 " and OrderBy "DESC" the result is
                // "Sco2 desc".
                string orderDirection = string.Equals((query.OrderBy ?? "").Trim(), "desc", StringComparison.OrdinalIgnoreCase) ? "desc" : "asc";
                strOrderBy = orderField + " " + orderDirection;
            }
            // The null first argument means no transaction. The select text, the WHERE text, its
            // parameters, the sort and the page size and number are passed separately for paging.
            dt = Tools.GetPagerList(null, strSql.ToString(), strWhere, parameterList, strOrderBy, query.Limit, query.Page);
            return dt;
        }
        #endregion
    }
}
