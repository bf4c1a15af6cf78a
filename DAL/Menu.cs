/*
 * Reads and writes rows of the MenuInfo table through SQLHelper, passing every value as a
 * SqlParameter. Exists, Add, Update, Delete and GetModel take an object that they cast to
 * SqlTransaction, so a caller can run several of them in one transaction; GetList, SetState,
 * GetMenuList, GetMenuListByRoles and ExistsChildren run without one. Update, Delete and SetState
 * put CreateUserID from SessionInfo.UserID into their where clause, so they only change rows the
 * session user created. GetList and the two menu tree queries read SessionInfo.IsAdmin to widen or
 * narrow which rows come back.
 */
using System;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using Utility;
using System.Collections.Generic;
using Model;
namespace DAL
{
	/// <summary>
	/// 数据访问类:Menu
	/// </summary>
	public class Menu
	{
		#region  BasicMethod
        /// <summary>
        /// Counts MenuInfo rows whose Link equals the given link. It returns true when that count,
        /// compared as text, is anything other than "0", so a count of 2 also gives true and the
        /// exact number is not reported.
        /// </summary>
        public bool Exists(object tran, string link)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(1) from MenuInfo ");
            strSql.Append(" where");
            strSql.Append(" Link = @Link");
            SqlParameter[] parameters = {
					new SqlParameter("@Link", SqlDbType.VarChar,100)			};
            parameters[0].Value = link;

            object obj = SQLHelper.ExecuteScalar((SqlTransaction)tran, strSql.ToString(), parameters);
            return obj.ToString() != "0";
        }

		/// <summary>
		/// 增加一条数据
		/// </summary>
		public bool Add(object tran,Model.MenuInfo model)
		{
			// Inserts one MenuInfo row from the model. MenuID is not written here. CreateUserID
			// and CreateDate come from the model, while Update and Delete take the owner from the
			// session.
			StringBuilder strSql=new StringBuilder();
			strSql.Append("insert into MenuInfo(");
			strSql.Append("ParentID,MenuName,Type,Link,Icon,State,Sort,CreateUserID,CreateDate");
			strSql.Append(") values (");
            strSql.Append("@ParentID,@MenuName,@Type,@Link,@Icon,@State,@Sort,@CreateUserID,@CreateDate");
            strSql.Append(") ");
			// The parameter sizes fix the lengths sent to the database: MenuName up to 20
			// characters, Link up to 100 and Icon up to 50. Update and Exists use the same sizes.
			SqlParameter[] parameters = {
					new SqlParameter("@ParentID", SqlDbType.Int,4),
					new SqlParameter("@MenuName", SqlDbType.VarChar,20),
					new SqlParameter("@Type", SqlDbType.TinyInt,1),
					new SqlParameter("@Link", SqlDbType.VarChar,100),
					new SqlParameter("@Icon", SqlDbType.VarChar,50),
					new SqlParameter("@State", SqlDbType.TinyInt,1),
					new SqlParameter("@Sort", SqlDbType.Int,4),
					new SqlParameter("@CreateUserID", SqlDbType.Int,4),
					new SqlParameter("@CreateDate", SqlDbType.Date,3)};
			parameters[0].Value = model.ParentID;
			parameters[1].Value = model.MenuName;
			parameters[2].Value = model.Type;
			parameters[3].Value = model.Link;
			parameters[4].Value = model.Icon;
			parameters[5].Value = model.State;
			parameters[6].Value = model.Sort;
			parameters[7].Value = model.CreateUserID;
			parameters[8].Value = model.CreateDate;

            // Returns true only when at least one row was inserted.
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
		/// 更新一条数据
		/// </summary>
		public bool Update(object tran,Model.MenuInfo model)
		{
			// Rewrites every editable column of the row matching model.MenuID. CreateUserID and
			// CreateDate keep their stored values.
			StringBuilder strSql=new StringBuilder();
			strSql.Append("update MenuInfo set ");
			strSql.Append("ParentID=@ParentID,");
			strSql.Append("MenuName=@MenuName,");
			strSql.Append("Type=@Type,");
			strSql.Append("Link=@Link,");
			strSql.Append("Icon=@Icon,");
			strSql.Append("State=@State,");
            strSql.Append("Sort=@Sort");
            // Because of the CreateUserID condition, a row owned by another user is left unchanged
            // and the method returns false. That is the same result as a MenuID that does not
            // exist.
            strSql.Append(" where MenuID=@MenuID and CreateUserID=@CreateUserID");
            SqlParameter[] parameters = {
					new SqlParameter("@MenuID", SqlDbType.Int,4),
					new SqlParameter("@ParentID", SqlDbType.Int,4),
					new SqlParameter("@MenuName", SqlDbType.VarChar,20),
					new SqlParameter("@Type", SqlDbType.TinyInt,1),
					new SqlParameter("@Link", SqlDbType.VarChar,100),
					new SqlParameter("@Icon", SqlDbType.VarChar,50),
					new SqlParameter("@State", SqlDbType.TinyInt,1),
					new SqlParameter("@Sort", SqlDbType.Int,4),
                    new SqlParameter("@CreateUserID", SqlDbType.Int,4)};
			parameters[0].Value = model.MenuID;
			parameters[1].Value = model.ParentID;
			parameters[2].Value = model.MenuName;
			parameters[3].Value = model.Type;
			parameters[4].Value = model.Link;
			parameters[5].Value = model.Icon;
			parameters[6].Value = model.State;
			parameters[7].Value = model.Sort;
			// The owner condition uses the session user, not model.CreateUserID, so the model's
			// owner value has no effect on which row is updated.
			parameters[8].Value = Convert.ToInt32(SessionInfo.UserID);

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
		/// 删除一条数据
		/// </summary>
		public bool Delete(object tran,int menuId)
		{
			
			// Removes the row only when it has this MenuID and belongs to the session user, and
			// returns false otherwise. Child menus are not checked here; ExistsChildren reports
			// them.
			StringBuilder strSql=new StringBuilder();
			strSql.Append("delete from MenuInfo ");
			strSql.Append(" where MenuID=@MenuID and CreateUserID=@CreateUserID");
            SqlParameter[] parameters = {
					new SqlParameter("@MenuID", SqlDbType.Int,4),
                    new SqlParameter("@CreateUserID",SqlDbType.Int,4)			};
			parameters[0].Value = menuId;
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
		/// 得到一个对象实体
		/// </summary>
		public Model.MenuInfo GetModel(object tran,int menuId)
		{
			
			// Loads one menu by MenuID with no owner condition, unlike Update and Delete.
			StringBuilder strSql=new StringBuilder();
			strSql.Append("select MenuID,ParentID,MenuName,Type,Link,Icon,State,Sort,CreateUserID,CreateDate ");
			strSql.Append(" from MenuInfo");
			strSql.Append(" where MenuID=@MenuID");
			SqlParameter[] parameters = {
					new SqlParameter("@MenuID", SqlDbType.Int,4)			};
			parameters[0].Value = menuId;

			Model.MenuInfo model=new Model.MenuInfo();
			DataSet ds=SQLHelper.GetDataSet((SqlTransaction)tran,strSql.ToString(),parameters);
			// Only the first row is mapped. When no row matches, the method returns null and the
			// empty model created above is discarded.
			if(ds.Tables[0].Rows.Count>0)
			{
				// Each column is turned into text and parsed back, so the numeric and date columns
				// must hold values that parse. For example, a Type of 1 becomes the int 1.
				model.MenuID=int.Parse(ds.Tables[0].Rows[0]["MenuID"].ToString());
				model.ParentID=int.Parse(ds.Tables[0].Rows[0]["ParentID"].ToString());
				model.MenuName=ds.Tables[0].Rows[0]["MenuName"].ToString();
				model.Type=int.Parse(ds.Tables[0].Rows[0]["Type"].ToString());
				model.Link=ds.Tables[0].Rows[0]["Link"].ToString();
				model.Icon=ds.Tables[0].Rows[0]["Icon"].ToString();
				model.State=int.Parse(ds.Tables[0].Rows[0]["State"].ToString());
				model.Sort=int.Parse(ds.Tables[0].Rows[0]["Sort"].ToString());
				model.CreateUserID=int.Parse(ds.Tables[0].Rows[0]["CreateUserID"].ToString());
				model.CreateDate=DateTime.Parse(ds.Tables[0].Rows[0]["CreateDate"].ToString());
                return model;
			}
			else
			{
				return null;
			}
		}
		/// <summary>
		/// 获得数据列表
		/// </summary>
		public DataTable GetList(QueryInfo query)
		{
			// Appends optional filters to a "where 1=1" base, so each filter can begin with "and"
			// whether or not an earlier one was added.
			DataTable dt=new DataTable();
			StringBuilder strSql=new StringBuilder();
			strSql.Append("select a.MenuID,a.ParentID,a.MenuName,a.Type,a.Link,a.Icon,a.State,a.Sort ");
			strSql.Append(" from MenuInfo a");
            strSql.Append(" where 1=1");
            List<SqlParameter> parameters = new List<SqlParameter>();
            // A MenuID in the query excludes that menu instead of selecting it. For example,
            // MenuID "5" returns every other menu.
            if (!string.IsNullOrEmpty(query.MenuID))
            {
                strSql.Append(" and a.MenuID<>@MenuID");
                parameters.Add(new SqlParameter("@MenuID", query.MenuID));
            }
            // Non-admin sessions see only the menus they created; admin sessions see all of them.
            if (!SessionInfo.IsAdmin)
            {
                strSql.Append(" and a.CreateUserID=@CreateUserID");
                parameters.Add(new SqlParameter("@CreateUserID", Convert.ToInt32(SessionInfo.UserID)));
            }
            // The order field and direction are concatenated into the SQL text, so they are used
            // only when IsSafeOrder accepts them. Otherwise, or when no field is given, rows sort
            // by Sort.
            if (!string.IsNullOrEmpty(query.OrderField) && IsSafeOrder(query))
            {
                strSql.Append(" order by a." + query.OrderField + " " + query.OrderBy);
            }
            else
            {
                strSql.Append(" order by a.Sort");
            }
            // Runs without a transaction and returns the first table of the result.
            dt = SQLHelper.GetDataSet(strSql.ToString(), parameters.ToArray()).Tables[0];
            return dt;
		}

        /// <summary>
        /// 设置状态
        /// </summary>
        public bool SetState(int menuId, int state)
        {
            // Changes only the State column of one menu owned by the session user, outside any
            // transaction. It returns false when the menu is missing or owned by someone else.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update MenuInfo set ");
            strSql.Append("State=@State");
            strSql.Append(" where MenuID=@MenuID and CreateUserID=@CreateUserID");
            SqlParameter[] parameters = {
					new SqlParameter("@State", state),
                    new SqlParameter("@MenuID",menuId),
                    new SqlParameter("@CreateUserID", Convert.ToInt32(SessionInfo.UserID))
                                        };            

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

        /// <summary>
        /// Lists active menus (State=1). Flag holds the MenuID from UserMenu when the given user
        /// has that menu, and null otherwise.
        /// </summary>
        public DataTable GetMenuList(int userId)
        {
            DataTable dt = new DataTable();
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select a.MenuID,a.ParentID,a.MenuName,b.MenuID Flag ");
            strSql.Append(" from MenuInfo a");
            strSql.Append(" left join UserMenu b");
            // The UserID condition sits in the on clause, not in where. That keeps every active
            // menu in the result even when the user has none of them. In where, it would drop the
            // menus without a UserMenu row.
            strSql.Append(" on a.MenuID=b.MenuID and b.UserID=@UserID ");
            strSql.Append(" where a.State=1 ");
            // Non-admin sessions see only Type 0 menus.
            if (!SessionInfo.IsAdmin)
            {
                strSql.Append(" and a.Type=0");
            }
            strSql.Append(" order by a.Sort");
            SqlParameter[] parameters ={
                                          new SqlParameter("@UserID",SqlDbType.Int,4)
                                      };
            parameters[0].Value = userId;
            dt = SQLHelper.GetDataSet(strSql.ToString(), parameters).Tables[0];
            return dt;
        }

        /// <summary>
        /// Works like GetMenuList, but Flag comes from RoleMenu for the given role. The role
        /// condition is also in the on clause, so active menus the role lacks still appear, with a
        /// null Flag.
        /// </summary>
        public DataTable GetMenuListByRoles(int roleId)
        {
            DataTable dt = new DataTable();
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select a.MenuID,a.ParentID,a.MenuName,b.MenuID Flag ");
            strSql.Append(" from MenuInfo a");
            strSql.Append(" left join RoleMenu b ");
            strSql.Append(" on a.MenuID=b.MenuID and b.RoleID=@RoleID");
            strSql.Append(" where a.State=1");
            if (!SessionInfo.IsAdmin)
            {
                strSql.Append(" and a.Type=0");
            }
            strSql.Append(" order by a.Sort");
            SqlParameter[] parameters ={
                                          new SqlParameter("@RoleID",SqlDbType.Int,4)
                                      };
            parameters[0].Value = roleId;
            dt = SQLHelper.GetDataSet(strSql.ToString(), parameters).Tables[0];
            return dt;
        }

        /// <summary>
        /// Accepts the requested order only when OrderField is a single identifier and OrderBy is
        /// empty, asc or desc in any letter case. An identifier here is letters, digits and
        /// underscores, not starting with a digit. For example, field Sort with direction DESC
        /// passes, while field a.Sort fails on the dot and the caller falls back to its default
        /// order. Callers test OrderField for null or empty first, which Regex.IsMatch needs.
        /// </summary>
        private static bool IsSafeOrder(QueryInfo query)
        {
            string orderBy = Convert.ToString(query.OrderBy);
            return Regex.IsMatch(query.OrderField, @"^[A-Za-z_][A-Za-z0-9_]*$")
                && (string.IsNullOrEmpty(orderBy)
                    || orderBy.Equals("asc", StringComparison.OrdinalIgnoreCase)
                    || orderBy.Equals("desc", StringComparison.OrdinalIgnoreCase));
        }
		#endregion  BasicMethod

        #region ExtensionMethod


        /// <summary>
        /// Returns true when any MenuInfo row names menuId as its ParentID, so a caller can tell
        /// whether the menu has children. It runs outside any transaction.
        /// </summary>
        public bool ExistsChildren(int menuId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(1) from MenuInfo ");
            strSql.Append(" where");
            strSql.Append(" ParentID = @ParentID");
            SqlParameter[] parameters = {
					new SqlParameter("@ParentID", menuId)			};
          
            object obj = SQLHelper.ExecuteScalar(strSql.ToString(), parameters);
            return obj.ToString() != "0";
        }
        #endregion  ExtensionMethod
	}
}
