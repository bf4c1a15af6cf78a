/*
 * Reads and writes user accounts in UserInfo, along with class membership, per-subject scores and
 * questionnaire answers, through SQLHelper, using parameterized SQL strings. Methods that take an
 * object tran cast it to SqlTransaction, so a caller can run several of them inside one
 * transaction. The other methods pass a null transaction or use the SQLHelper overloads that take
 * none. Many writes add a CreateUserID condition taken from SessionInfo.UserID, so a session can
 * only change accounts it created, and a false result covers both "no such row" and "created by
 * someone else". Single-row reads return a model built from the first matching row, or null; list
 * reads return a DataTable, and no method keeps state between calls.
 */
using System;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using Utility;
using Model;
using System.Collections.Generic;

namespace DAL
{
	/// <summary>
	/// 数据访问类:User
	/// </summary>
	public class User
	{
        #region 通用方法

        /// <summary>
        /// Counts UserInfo rows with this login id and returns true for any count other than zero,
        /// so a count of 2 also gives true. The cast of tran to SqlTransaction accepts null, but
        /// any other object type throws InvalidCastException; this holds for every method here that
        /// takes tran.
        /// </summary>
        public bool Exists(object tran, string loginId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(1) from UserInfo ");
            strSql.Append(" where");

            strSql.Append(" LoginID = @LoginID");
            // The parameter is declared VarChar(30), the same size that Add and the login-id
            // lookups use.
            SqlParameter[] parameters = {
					new SqlParameter("@LoginID", SqlDbType.VarChar,30) };
            parameters[0].Value = loginId;

            object obj = SQLHelper.ExecuteScalar((SqlTransaction)tran, strSql.ToString(), parameters);
            // count(1) without GROUP BY always returns exactly one row, so obj holds a number
            // here. Its string form is compared with "0" rather than cast to an integer.
            return obj.ToString() != "0";
        }

        /// <summary>
        /// Returns true when ClassScore already holds a row for this class, subject and user. This
        /// is the same three-column key that GetScoreModelByKey selects on; AddScore does not run
        /// this check itself.
        /// </summary>
        public bool ExistsScore(object tran, int classId, int subId, int userId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(1) from ClassScore ");
            strSql.Append(" where");
            strSql.Append(" ClassID = @ClassID");
            strSql.Append(" and SubID = @SubID");
            strSql.Append(" and UserID = @UserID");
            SqlParameter[] parameters = {
					new SqlParameter("@ClassID", SqlDbType.Int,4),
                    new SqlParameter("@SubID", SqlDbType.Int,4),
					new SqlParameter("@UserID", SqlDbType.Int,4)
			};
            parameters[0].Value = classId;
            parameters[1].Value = subId;
            parameters[2].Value = userId;

            object obj = SQLHelper.ExecuteScalar((SqlTransaction)tran, strSql.ToString(), parameters);
            return obj.ToString() != "0";
        }

        /// <summary>
        /// Uses the same count pattern on UserAnswer, with a four-part key (class, subject, user
        /// and template id). GetAnswerModelByKey matches on the same four values.
        /// </summary>
        public bool ExistsAnswer(object tran, int classId, int subId, int userId, int tempId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(1) from UserAnswer ");
            strSql.Append(" where");
            strSql.Append(" ClassID = @ClassID");
            strSql.Append(" and SubID = @SubID");
            strSql.Append(" and UserID = @UserID");
            strSql.Append(" and TempID = @TempID");
            SqlParameter[] parameters = {
					new SqlParameter("@ClassID", SqlDbType.Int,4),
                    new SqlParameter("@SubID", SqlDbType.Int,4),
					new SqlParameter("@UserID", SqlDbType.Int,4),
                    new SqlParameter("@TempID", SqlDbType.Int,4)
			};
            parameters[0].Value = classId;
            parameters[1].Value = subId;
            parameters[2].Value = userId;
            parameters[3].Value = tempId;

            object obj = SQLHelper.ExecuteScalar((SqlTransaction)tran, strSql.ToString(), parameters);
            return obj.ToString() != "0";
        }

        /// <summary>
        /// Tests only UserID, so membership in any single class is enough to return true.
        /// </summary>
        public bool ExistsClassUser(object tran, int userId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(1) from ClassUser ");
            strSql.Append(" where");
            strSql.Append(" UserID = @UserID");
            SqlParameter[] parameters = {
					new SqlParameter("@UserID", SqlDbType.Int,4)
			};
            parameters[0].Value = userId;

            object obj = SQLHelper.ExecuteScalar((SqlTransaction)tran, strSql.ToString(), parameters);
            return obj.ToString() != "0";
        }

        /// <summary>
        /// Inserts one account from the model. UserID is not in the column list, so its value is
        /// left to the database, and model.UserID is neither read nor filled in. Returns true when
        /// at least one row is reported as affected.
        /// </summary>
        public bool Add(object tran, Model.UserInfo model)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into UserInfo(");
            strSql.Append("LoginID,Pwd,UserName,Phone,Remark,Type,State,CreateUserID,CreateDate");
            strSql.Append(") values (");
            strSql.Append("@LoginID,@Pwd,@UserName,@Phone,@Remark,@Type,@State,@CreateUserID,@CreateDate");
            strSql.Append(") ");

            // Each string parameter has an explicit Size. SqlClient sends at most that many
            // characters, so a longer LoginID, Pwd, UserName, Phone or Remark is cut, not
            // rejected.
            SqlParameter[] parameters = {
					new SqlParameter("@LoginID", SqlDbType.VarChar,30),
					new SqlParameter("@Pwd", SqlDbType.VarChar,32),
					new SqlParameter("@UserName", SqlDbType.VarChar,30),
					new SqlParameter("@Phone", SqlDbType.VarChar,30),
					new SqlParameter("@Remark", SqlDbType.VarChar,50),
					new SqlParameter("@Type", SqlDbType.TinyInt,1),
					new SqlParameter("@State", SqlDbType.TinyInt,1),
                    new SqlParameter("@CreateUserID", SqlDbType.Int,4),
					new SqlParameter("@CreateDate", SqlDbType.Date,3)};
            parameters[0].Value = model.LoginID;
            parameters[1].Value = model.Pwd;
            parameters[2].Value = model.UserName;
            parameters[3].Value = model.Phone;
            parameters[4].Value = model.Remark;
            parameters[5].Value = model.Type;
            parameters[6].Value = model.State;
            parameters[7].Value = model.CreateUserID;
            // SqlDbType.Date carries only the calendar date, so any time of day in
            // model.CreateDate is not sent.
            parameters[8].Value = model.CreateDate;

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
        /// Updates LoginID, UserName, Phone, Remark, Type and State, but never Pwd or MessState.
        /// The CreateUserID condition limits the update to accounts the session user created. If
        /// the account belongs to another creator, zero rows change and the method returns false.
        /// </summary>
        public bool Update(object tran, Model.UserInfo model)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update UserInfo set ");
            strSql.Append("LoginID=@LoginID,");
            strSql.Append("UserName=@UserName,");
            strSql.Append("Phone=@Phone,");
            strSql.Append("Remark=@Remark,");
            strSql.Append("Type=@Type,");
            strSql.Append("State=@State");
            strSql.Append(" where UserID=@UserID and CreateUserID=@CreateUserID");

            SqlParameter[] parameters = {
					new SqlParameter("@UserID", SqlDbType.Int,4),
					new SqlParameter("@LoginID", SqlDbType.VarChar,30),
					new SqlParameter("@UserName", SqlDbType.VarChar,30),
					new SqlParameter("@Phone", SqlDbType.VarChar,30),
					new SqlParameter("@Remark", SqlDbType.VarChar,50),
					new SqlParameter("@Type", SqlDbType.TinyInt,1),
					new SqlParameter("@State", SqlDbType.TinyInt,1),
                    new SqlParameter("@CreateUserID", SqlDbType.Int,4)
                    };
            // Parameters are bound by name, so their order in the array need not follow their
            // order in the SQL text.
            parameters[0].Value = model.UserID;
            parameters[1].Value = model.LoginID;
            parameters[2].Value = model.UserName;
            parameters[3].Value = model.Phone;
            parameters[4].Value = model.Remark;
            parameters[5].Value = model.Type;
            parameters[6].Value = model.State;
            // The creator id comes from the session, not the model, so model.CreateUserID has no
            // effect here. Convert.ToInt32 throws if SessionInfo.UserID cannot be read as a
            // number.
            parameters[7].Value = Convert.ToInt32(SessionInfo.UserID);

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
        /// Uses the same column set as Update but matches on UserID alone. It changes whichever
        /// account id the model carries, regardless of who created it.
        /// </summary>
        public bool UpdateSelf(object tran, Model.UserInfo model)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update UserInfo set ");
            strSql.Append("LoginID=@LoginID,");
            strSql.Append("UserName=@UserName,");
            strSql.Append("Phone=@Phone,");
            strSql.Append("Remark=@Remark,");
            strSql.Append("Type=@Type,");
            strSql.Append("State=@State");
            strSql.Append(" where UserID=@UserID");

            SqlParameter[] parameters = {
					new SqlParameter("@UserID", SqlDbType.Int,4),
					new SqlParameter("@LoginID", SqlDbType.VarChar,30),
					new SqlParameter("@UserName", SqlDbType.VarChar,30),
					new SqlParameter("@Phone", SqlDbType.VarChar,30),
					new SqlParameter("@Remark", SqlDbType.VarChar,50),
					new SqlParameter("@Type", SqlDbType.TinyInt,1),
					new SqlParameter("@State", SqlDbType.TinyInt,1)
                    };
            parameters[0].Value = model.UserID;
            parameters[1].Value = model.LoginID;
            parameters[2].Value = model.UserName;
            parameters[3].Value = model.Phone;
            parameters[4].Value = model.Remark;
            parameters[5].Value = model.Type;
            parameters[6].Value = model.State;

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
        /// Writes only MessState, limited to accounts the session user created. GetList and
        /// GetExportList later filter on this column against the text "发送成功".
        /// </summary>
        public bool UpdateMess(object tran, Model.UserInfo model)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update UserInfo set ");
            strSql.Append("MessState=@MessState");
            strSql.Append(" where UserID=@UserID and CreateUserID=@CreateUserID");

            SqlParameter[] parameters = {
					new SqlParameter("@MessState", SqlDbType.VarChar,50),
					new SqlParameter("@UserID", SqlDbType.Int,4),
                    new SqlParameter("@CreateUserID", SqlDbType.Int,4)
                    };
            parameters[0].Value = model.MessState;
            parameters[1].Value = model.UserID;
            // The session user id is used as the creator filter, exactly as in Update.
            parameters[2].Value = Convert.ToInt32(SessionInfo.UserID);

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
        /// Deletes one account that the session user created, unless its Type is 1. A false result
        /// means the id did not exist, belongs to another creator, or has Type 1. DeleteUser uses a
        /// LoginID test instead of the Type test.
        /// </summary>
        public bool Delete(object tran, int userId)
        {

            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from UserInfo ");
            strSql.Append(" where UserID=@UserID and CreateUserID=@CreateUserID");
            strSql.Append(" and Type<>1");
            SqlParameter[] parameters = {
					new SqlParameter("@UserID", SqlDbType.Int,4),
                    new SqlParameter("@CreateUserID", SqlDbType.Int,4)
			};
            parameters[0].Value = userId;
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
        /// Loads one account by UserID, or returns null when no row matches. Each value goes
        /// through ToString and then Parse. A NULL text column therefore becomes an empty string,
        /// while a NULL in UserID, Type, State, CreateUserID or CreateDate becomes "" and makes
        /// Parse throw FormatException.
        /// </summary>
        public Model.UserInfo GetModel(object tran, int userId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select UserID,LoginID,Pwd,UserName,Phone,Remark,Type,State,CreateUserID,CreateDate ");
            strSql.Append(" from UserInfo");
            strSql.Append(" where UserID=@UserID");
            SqlParameter[] parameters = {
					new SqlParameter("@UserID", SqlDbType.Int,4)
			};
            parameters[0].Value = userId;

            Model.UserInfo model = new Model.UserInfo();
            DataSet ds = SQLHelper.GetDataSet((SqlTransaction)tran, strSql.ToString(), parameters);
            if (ds.Tables[0].Rows.Count > 0)
            {
                model.UserID = int.Parse(ds.Tables[0].Rows[0]["UserID"].ToString());
                model.LoginID = ds.Tables[0].Rows[0]["LoginID"].ToString();
                model.Pwd = ds.Tables[0].Rows[0]["Pwd"].ToString();
                model.UserName = ds.Tables[0].Rows[0]["UserName"].ToString();
                model.Phone = ds.Tables[0].Rows[0]["Phone"].ToString();
                model.Remark = ds.Tables[0].Rows[0]["Remark"].ToString();
                model.Type = int.Parse(ds.Tables[0].Rows[0]["Type"].ToString());
                model.State = int.Parse(ds.Tables[0].Rows[0]["State"].ToString());
                model.CreateUserID = int.Parse(ds.Tables[0].Rows[0]["CreateUserID"].ToString());
                // The date is printed and parsed back under the current culture, so the round trip
                // agrees on the format; parts of a second do not survive it.
                model.CreateDate = DateTime.Parse(ds.Tables[0].Rows[0]["CreateDate"].ToString());
                return model;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Loads one ClassScore row by ScoreID, with the class, subject and teacher names taken
        /// from left joins. A missing class, subject or teacher leaves that name empty instead of
        /// dropping the score. If ClassSub has several rows for the same class and subject, the
        /// query returns several rows and only the first is read.
        /// </summary>
        public Model.ClassScoreInfo GetScoreModel(object tran, int scoreId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select a.ScoreID,a.ClassID,b.ClassName,b.ClassType,a.SubID,c.SubName,e.TeachName,a.UserID,a.Score,a.State,a.CreateDate ");
            // ClassSub is joined on class and subject, so TeachName is the teacher of the rated subject.
            strSql.Append(" from ClassScore a left join ClassInfo b on a.ClassID=b.ClassID left join SubjectInfo c on a.SubID=c.SubID left join ClassSub d on a.ClassID=d.ClassID and a.SubID=d.SubID left join TeachInfo e on d.TeachID=e.TeachID");
            strSql.Append(" where ScoreID=@ScoreID");
            SqlParameter[] parameters = {
					new SqlParameter("@ScoreID", SqlDbType.Int,4)
			};
            parameters[0].Value = scoreId;

            Model.ClassScoreInfo model = new Model.ClassScoreInfo();
            DataSet ds = SQLHelper.GetDataSet((SqlTransaction)tran, strSql.ToString(), parameters);
            if (ds.Tables[0].Rows.Count > 0)
            {
                model.ScoreID = int.Parse(ds.Tables[0].Rows[0]["ScoreID"].ToString());
                model.ClassID = int.Parse(ds.Tables[0].Rows[0]["ClassID"].ToString());
                model.SubID = int.Parse(ds.Tables[0].Rows[0]["SubID"].ToString());
                model.UserID = int.Parse(ds.Tables[0].Rows[0]["UserID"].ToString());
                // Score is parsed as a double, matching the Float parameter that AddScore and
                // UpdateScore write.
                model.Score = double.Parse(ds.Tables[0].Rows[0]["Score"].ToString());
                model.State = int.Parse(ds.Tables[0].Rows[0]["State"].ToString());
                model.CreateDate = DateTime.Parse(ds.Tables[0].Rows[0]["CreateDate"].ToString());
                model.ClassName = ds.Tables[0].Rows[0]["ClassName"].ToString();
                model.SubName = ds.Tables[0].Rows[0]["SubName"].ToString();
                model.TeachName = ds.Tables[0].Rows[0]["TeachName"].ToString();
                return model;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Runs the same query and mapping as GetScoreModel, but selects by the class, subject and
        /// user key that ExistsScore counts. This yields the ScoreID that UpdateScore matches on.
        /// Returns null when that user has no score for the subject.
        /// </summary>
        public Model.ClassScoreInfo GetScoreModelByKey(object tran, int classId, int subId, int userId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select a.ScoreID,a.ClassID,b.ClassName,b.ClassType,a.SubID,c.SubName,e.TeachName,a.UserID,a.Score,a.State,a.CreateDate ");
            strSql.Append(" from ClassScore a left join ClassInfo b on a.ClassID=b.ClassID left join SubjectInfo c on a.SubID=c.SubID left join ClassSub d on a.ClassID=d.ClassID and a.SubID=d.SubID left join TeachInfo e on d.TeachID=e.TeachID");
            strSql.Append(" where a.ClassID=@ClassID and a.SubID=@SubID and a.UserID=@UserID");
            SqlParameter[] parameters = {
					new SqlParameter("@ClassID", SqlDbType.Int,4),
					new SqlParameter("@SubID", SqlDbType.Int,4),
					new SqlParameter("@UserID", SqlDbType.Int,4)
			};
            parameters[0].Value = classId;
            parameters[1].Value = subId;
            parameters[2].Value = userId;

            Model.ClassScoreInfo model = new Model.ClassScoreInfo();
            DataSet ds = SQLHelper.GetDataSet((SqlTransaction)tran, strSql.ToString(), parameters);
            if (ds.Tables[0].Rows.Count > 0)
            {
                model.ScoreID = int.Parse(ds.Tables[0].Rows[0]["ScoreID"].ToString());
                model.ClassID = int.Parse(ds.Tables[0].Rows[0]["ClassID"].ToString());
                model.SubID = int.Parse(ds.Tables[0].Rows[0]["SubID"].ToString());
                model.UserID = int.Parse(ds.Tables[0].Rows[0]["UserID"].ToString());
                model.Score = double.Parse(ds.Tables[0].Rows[0]["Score"].ToString());
                model.State = int.Parse(ds.Tables[0].Rows[0]["State"].ToString());
                model.CreateDate = DateTime.Parse(ds.Tables[0].Rows[0]["CreateDate"].ToString());
                model.ClassName = ds.Tables[0].Rows[0]["ClassName"].ToString();
                model.SubName = ds.Tables[0].Rows[0]["SubName"].ToString();
                model.TeachName = ds.Tables[0].Rows[0]["TeachName"].ToString();
                return model;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Loads the answer for one question template by class, subject and user, or returns null
        /// when none is stored yet. Option texts are read as strings. Each UserSco column goes
        /// through int.Parse, so a NULL score throws FormatException.
        /// </summary>
        public Model.UserAnswerInfo GetAnswerModelByKey(object tran, int classId,int subId,int userId,int tempId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select a.AnswerID,a.ClassID,a.SubID,a.UserID,a.TempID,a.UserOpt1,a.UserSco1,a.UserOpt2,a.UserSco2,a.UserOpt3,a.UserSco3,a.UserOpt4,a.UserSco4,a.UserAdvice ");
            strSql.Append(" from UserAnswer a");
            strSql.Append(" where a.ClassID=@ClassID and a.SubID=@SubID and a.UserID=@UserID and a.TempID=@TempID");
            SqlParameter[] parameters = {
					new SqlParameter("@ClassID", SqlDbType.Int,4),
					new SqlParameter("@SubID", SqlDbType.Int,4),
					new SqlParameter("@UserID", SqlDbType.Int,4),
					new SqlParameter("@TempID", SqlDbType.Int,4)
			};
            parameters[0].Value = classId;
            parameters[1].Value = subId;
            parameters[2].Value = userId;
            parameters[3].Value = tempId;

            Model.UserAnswerInfo model = new Model.UserAnswerInfo();
            DataSet ds = SQLHelper.GetDataSet((SqlTransaction)tran, strSql.ToString(), parameters);
            if (ds.Tables[0].Rows.Count > 0)
            {
                model.AnswerID = int.Parse(ds.Tables[0].Rows[0]["AnswerID"].ToString());
                model.ClassID = int.Parse(ds.Tables[0].Rows[0]["ClassID"].ToString());
                model.SubID = int.Parse(ds.Tables[0].Rows[0]["SubID"].ToString());
                model.UserID = int.Parse(ds.Tables[0].Rows[0]["UserID"].ToString());
                model.TempID = int.Parse(ds.Tables[0].Rows[0]["TempID"].ToString());
                model.UserOpt1 = ds.Tables[0].Rows[0]["UserOpt1"].ToString();
                model.UserSco1 = int.Parse(ds.Tables[0].Rows[0]["UserSco1"].ToString());
                model.UserOpt2 = ds.Tables[0].Rows[0]["UserOpt2"].ToString();
                model.UserSco2 = int.Parse(ds.Tables[0].Rows[0]["UserSco2"].ToString());
                model.UserOpt3 = ds.Tables[0].Rows[0]["UserOpt3"].ToString();
                model.UserSco3 = int.Parse(ds.Tables[0].Rows[0]["UserSco3"].ToString());
                model.UserOpt4 = ds.Tables[0].Rows[0]["UserOpt4"].ToString();
                model.UserSco4 = int.Parse(ds.Tables[0].Rows[0]["UserSco4"].ToString());
                model.UserAdvice = ds.Tables[0].Rows[0]["UserAdvice"].ToString();
                return model;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Finds the account whose LoginID and Pwd both equal the given values, outside any
        /// transaction. Pwd is compared with the stored column as passed in; no transformation
        /// happens here. A null result does not tell an unknown login id apart from a wrong
        /// password.
        /// </summary>
        public Model.UserInfo GetModelByName(string loginId, string pwd)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select UserID,LoginID,Pwd,UserName,Phone,Remark,Type,State,CreateUserID,CreateDate ");
            strSql.Append(" from UserInfo");
            strSql.Append(" where LoginID=@LoginID");
            strSql.Append(" and Pwd=@Pwd");
            SqlParameter[] parameters = {
					new SqlParameter("@LoginID", SqlDbType.VarChar,30),
					new SqlParameter("@Pwd", SqlDbType.VarChar,32)
			};
            parameters[0].Value = loginId;
            parameters[1].Value = pwd;

            Model.UserInfo model = new Model.UserInfo();
            // Casting null to SqlTransaction picks the SQLHelper overload that takes a transaction
            // and hands it none.
            DataSet ds = SQLHelper.GetDataSet((SqlTransaction)null, strSql.ToString(), parameters);
            if (ds.Tables[0].Rows.Count > 0)
            {
                model.UserID = int.Parse(ds.Tables[0].Rows[0]["UserID"].ToString());
                model.LoginID = ds.Tables[0].Rows[0]["LoginID"].ToString();
                model.Pwd = ds.Tables[0].Rows[0]["Pwd"].ToString();
                model.UserName = ds.Tables[0].Rows[0]["UserName"].ToString();
                model.Phone = ds.Tables[0].Rows[0]["Phone"].ToString();
                model.Remark = ds.Tables[0].Rows[0]["Remark"].ToString();
                model.Type = int.Parse(ds.Tables[0].Rows[0]["Type"].ToString());
                model.State = int.Parse(ds.Tables[0].Rows[0]["State"].ToString());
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
        /// Looks up an account by login id alone, outside any transaction. The overload below runs
        /// the same query inside the caller's transaction.
        /// </summary>
        public Model.UserInfo GetModelByLoginID(string loginId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select UserID,LoginID,Pwd,UserName,Phone,Remark,Type,State,CreateUserID,CreateDate ");
            strSql.Append(" from UserInfo");
            strSql.Append(" where LoginID=@LoginID");
            SqlParameter[] parameters = {
					new SqlParameter("@LoginID", SqlDbType.VarChar,30) };
            parameters[0].Value = loginId;

            Model.UserInfo model = new Model.UserInfo();
            DataSet ds = SQLHelper.GetDataSet((SqlTransaction)null, strSql.ToString(), parameters);
            if (ds.Tables[0].Rows.Count > 0)
            {
                model.UserID = int.Parse(ds.Tables[0].Rows[0]["UserID"].ToString());
                model.LoginID = ds.Tables[0].Rows[0]["LoginID"].ToString();
                model.Pwd = ds.Tables[0].Rows[0]["Pwd"].ToString();
                model.UserName = ds.Tables[0].Rows[0]["UserName"].ToString();
                model.Phone = ds.Tables[0].Rows[0]["Phone"].ToString();
                model.Remark = ds.Tables[0].Rows[0]["Remark"].ToString();
                model.Type = int.Parse(ds.Tables[0].Rows[0]["Type"].ToString());
                model.State = int.Parse(ds.Tables[0].Rows[0]["State"].ToString());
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
        /// Transactional overload of the lookup above, with an identical query and mapping. Use it
        /// when the read must see uncommitted writes made earlier in the same transaction.
        /// </summary>
        public Model.UserInfo GetModelByLoginID(object tran,string loginId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select UserID,LoginID,Pwd,UserName,Phone,Remark,Type,State,CreateUserID,CreateDate ");
            strSql.Append(" from UserInfo");
            strSql.Append(" where LoginID=@LoginID");
            SqlParameter[] parameters = {
					new SqlParameter("@LoginID", SqlDbType.VarChar,30) };
            parameters[0].Value = loginId;

            Model.UserInfo model = new Model.UserInfo();
            DataSet ds = SQLHelper.GetDataSet((SqlTransaction)tran, strSql.ToString(), parameters);
            if (ds.Tables[0].Rows.Count > 0)
            {
                model.UserID = int.Parse(ds.Tables[0].Rows[0]["UserID"].ToString());
                model.LoginID = ds.Tables[0].Rows[0]["LoginID"].ToString();
                model.Pwd = ds.Tables[0].Rows[0]["Pwd"].ToString();
                model.UserName = ds.Tables[0].Rows[0]["UserName"].ToString();
                model.Phone = ds.Tables[0].Rows[0]["Phone"].ToString();
                model.Remark = ds.Tables[0].Rows[0]["Remark"].ToString();
                model.Type = int.Parse(ds.Tables[0].Rows[0]["Type"].ToString());
                model.State = int.Parse(ds.Tables[0].Rows[0]["State"].ToString());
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
        /// Resets one account's MessState to an empty string, but only if the session user created
        /// that account. These parameters use the name-and-value constructor, so SqlClient infers
        /// their types from the values instead of using declared sizes.
        /// </summary>
        public bool ClearMessState(int userId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update UserInfo set ");
            strSql.Append("MessState=@MessState ");
            strSql.Append(" where UserID=@UserID and CreateUserID=@CreateUserID");

            SqlParameter[] parameters = {
					new SqlParameter("@MessState", ""),
					new SqlParameter("@UserID", userId),
                    new SqlParameter("@CreateUserID", Convert.ToInt32(SessionInfo.UserID))                    
                    };

            // This SQLHelper overload takes no transaction, so this write runs on its own and
            // cannot join a caller's transaction.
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
        /// Resets MessState to an empty string on every account the session user created. SQL
        /// Server counts matched rows even when the value is already empty, so false means the user
        /// created no accounts.
        /// </summary>
        public bool ClearMessState()
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update UserInfo set ");
            strSql.Append("MessState=@MessState ");
            strSql.Append(" where CreateUserID=@CreateUserID");

            SqlParameter[] parameters = {
					new SqlParameter("@MessState", ""),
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
        /// Builds one page of accounts for a list. The select, the filter text, its parameters and
        /// the sort are handed to Tools.GetPagerList as separate pieces, together with query.Limit
        /// and query.Page. The self-join on CreateUserID adds the creator's login id as
        /// CreateLoginID. It is a left join, so accounts without a matching creator still appear,
        /// with that column NULL.
        /// </summary>
        public DataTable GetList(Model.QueryInfo query)
        {
            DataTable dt = new DataTable();
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select a.UserID,a.LoginID,a.UserName,a.Phone,a.Remark,a.Type,a.State,a.MessState,b.LoginID as CreateLoginID,a.CreateDate ");
            strSql.Append(" from UserInfo a left join UserInfo b on a.CreateUserID=b.UserID");
            // " 1=1" lets every optional filter begin with " and" without tracking whether it is
            // the first one.
            string where = " 1=1";
            List<SqlParameter> list = new List<SqlParameter>();
            // In this method query.UserID excludes that one account (<>). GetAllList and
            // GetUserClassList use the same field to select an account (=).
            if (!string.IsNullOrEmpty(query.UserID))
            {
                where += " and a.UserID<>@UserID";
                list.Add(new SqlParameter("@UserID", query.UserID));
            }
            if (!string.IsNullOrEmpty(query.Key))
            {
                where += " and (a.LoginID like @Key";
                where += " or a.UserName like @Key)";
                // The key is wrapped in %, so it matches anywhere in LoginID or UserName; for
                // example, Key "li" becomes "%li%". One parameter serves both LIKE tests. Any % or
                // _ typed in the key also acts as a wildcard.
                list.Add(new SqlParameter("@Key", "%" + query.Key + "%"));
            }
            // An empty value or the placeholder "请选择" means no MessState filter. "发送成功" keeps rows
            // with exactly that state. Any other value keeps rows whose state differs from "发送成功",
            // so the chosen text itself is never sent. Rows with a NULL MessState match neither
            // branch, because a comparison with NULL is never true.
            if (!string.IsNullOrEmpty(query.MessState) && query.MessState != "请选择")
            {
                if (query.MessState == "发送成功")
                {
                    where += " and a.MessState=@MessState";
                    list.Add(new SqlParameter("@MessState", query.MessState));
                }
                else
                {
                    where += " and a.MessState<>@MessState";
                    list.Add(new SqlParameter("@MessState", "发送成功"));
                }
            }
            // This default sort applies when no usable sort field is given.
            string order = "UserID";
            // OrderField is pasted into the SQL text, not bound as a parameter, so it is used only
            // when it consists of word characters and dots, such as "a.LoginID". Anything else
            // keeps the default. OrderBy is trimmed and compared without case, and only "desc"
            // sorts descending. For example, OrderBy " DESC " gives "a.LoginID desc", while null
            // or "down" gives "a.LoginID asc".
            if (!string.IsNullOrEmpty(query.OrderField) && Regex.IsMatch(query.OrderField, @"^[\w\.]+$"))
            {
                order = query.OrderField + " " + (string.Equals((query.OrderBy ?? "").Trim(), "desc", StringComparison.OrdinalIgnoreCase) ? "desc" : "asc");
            }
            dt = Tools.GetPagerList(null,
                    strSql.ToString(),
                     where,
                    list,
                    order,
                    query.Limit, query.Page);            
            return dt;
        }

        /// <summary>
        /// Returns accounts in one unpaged DataTable. It adds the Pwd and CreateUserID columns to
        /// those that GetList shows, and uses the same self-join for CreateLoginID.
        /// </summary>
        public DataTable GetAllList(Model.QueryInfo query)
        {
            DataTable dt = new DataTable();
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select a.UserID,a.LoginID,a.Pwd,a.UserName,a.Phone,a.Remark,a.Type,a.State,a.MessState,b.LoginID as CreateLoginID,a.CreateUserID,a.CreateDate ");
            strSql.Append(" from UserInfo a left join UserInfo b on a.CreateUserID=b.UserID");
            string where = " 1=1";
            List<SqlParameter> list = new List<SqlParameter>();
            if (!string.IsNullOrEmpty(query.UserID))
            {
                where += " and a.UserID=@UserID";
                list.Add(new SqlParameter("@UserID", query.UserID));
            }
            if (!string.IsNullOrEmpty(query.Key))
            {
                where += " and (a.LoginID like @Key";
                where += " or a.UserName like @Key)";
                list.Add(new SqlParameter("@Key", "%" + query.Key + "%"));
            }
            dt = SQLHelper.GetDataSet(strSql.ToString(), list.ToArray()).Tables[0];
            return dt;
        }

        /// <summary>
        /// Lists class memberships as ClassID and UserID pairs. With query.UserID set it returns
        /// that user's classes; when the field is null or empty it returns every row of ClassUser.
        /// </summary>
        public DataTable GetUserClassList(Model.QueryInfo query)
        {
            DataTable dt = new DataTable();
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select a.ClassID,a.UserID ");
            strSql.Append(" from ClassUser a");
            strSql.Append(" where 1=1");
            List<SqlParameter> list = new List<SqlParameter>();
            if (!string.IsNullOrEmpty(query.UserID))
            {
                strSql.Append(" and a.UserID=@UserID");
                list.Add(new SqlParameter("@UserID", query.UserID));
            }
            
            dt = SQLHelper.GetDataSet(strSql.ToString(), list.ToArray()).Tables[0];
            return dt;
        }

        /// <summary>
        /// Deletes one account without a transaction, limited to accounts the session user created.
        /// The row whose LoginID is 'Admin' is always kept. Unlike Delete and BatchDeleteUser, this
        /// statement does not test Type.
        /// </summary>
        public bool DeleteUser(int userId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from UserInfo ");
            strSql.Append(" where UserID=@UserID and CreateUserID=@CreateUserID");
            strSql.Append(" and LoginID<>'Admin'");
            SqlParameter[] parameters = {
					new SqlParameter("@UserID", userId),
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
        /// Sets State to whatever integer is passed, on one account the session user created.
        /// AllLock and AllUnLock write 0 and 1 to all such accounts at once.
        /// </summary>
        public bool SetState(int userId,int state)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update UserInfo set ");
            strSql.Append("State=@State");
            strSql.Append(" where UserID=@UserID and CreateUserID=@CreateUserID");

            SqlParameter[] parameters = {
					new SqlParameter("@State", state),
					new SqlParameter("@UserID", userId),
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
        /// Overwrites Pwd on one account the session user created. A null pwd is stored as an empty
        /// string because of the ?? fallback. The value is written as given, with no change made
        /// here.
        /// </summary>
        public bool ResetPwd(int userId, string pwd)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update UserInfo set ");
            strSql.Append(" Pwd=@Pwd");
            strSql.Append(" where UserID=@UserID and CreateUserID=@CreateUserID");
            SqlParameter[] parameters ={
					new SqlParameter("@UserID", userId),
                    new SqlParameter("@CreateUserID", Convert.ToInt32(SessionInfo.UserID)),
                    new SqlParameter("@Pwd", pwd ?? "")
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
        /// Performs the same creator-limited password write as ResetPwd, but with typed parameters:
        /// VarChar(32) for the password, so longer values are cut to 32 characters. It runs through
        /// the transaction-taking overload with a null transaction.
        /// </summary>
        public bool UpdatePass(string pwd, int userId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update UserInfo set ");
            strSql.Append(" Pwd=@Pwd");
            strSql.Append(" where UserID=@UserID and CreateUserID=@CreateUserID");
            SqlParameter[] parameters ={
					new SqlParameter("@UserID", SqlDbType.Int,4),
                    new SqlParameter("@Pwd", SqlDbType.VarChar,32),
                    new SqlParameter("@CreateUserID", SqlDbType.Int,4)
			};
            parameters[0].Value = userId;
            parameters[1].Value = pwd;
            parameters[2].Value = Convert.ToInt32(SessionInfo.UserID);

            int rows = SQLHelper.ExecuteNonQuery((SqlTransaction)null, strSql.ToString(), parameters);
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
        /// Writes the password of whichever account id is passed, matching on UserID only, with no
        /// creator condition.
        /// </summary>
        public bool UpdatePassSelf(string pwd, int userId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update UserInfo set ");
            strSql.Append(" Pwd=@Pwd");
            strSql.Append(" where UserID=@UserID");
            SqlParameter[] parameters ={
					new SqlParameter("@UserID", SqlDbType.Int,4),
                    new SqlParameter("@Pwd", SqlDbType.VarChar,32)
			};
            parameters[0].Value = userId;
            parameters[1].Value = pwd;

            int rows = SQLHelper.ExecuteNonQuery((SqlTransaction)null, strSql.ToString(), parameters);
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
        /// Builds a selection list. The first entry has Id "0" and LoginID "请选择", the same text the
        /// MessState filters treat as no choice, followed by one entry per account ordered by
        /// UserID. Admins get every account; other users get only the accounts they created. For
        /// example, a non-admin who created two accounts gets three entries. Only Id, holding
        /// UserID as a string, and LoginID are filled.
        /// </summary>
        public List<Model.UserInfo> GetModelList()
        {
            List<Model.UserInfo> list = new List<Model.UserInfo>();
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select a.UserID,a.LoginID ");
            strSql.Append(" from UserInfo a");
            strSql.Append(" where 1=1");
            List<SqlParameter> pl = new List<SqlParameter>();
            if (!SessionInfo.IsAdmin)
            {
                strSql.Append(" and a.CreateUserID=@CreateUserID");
                // Here SessionInfo.UserID is passed as it is, and SqlClient infers its type. The
                // write methods convert it with Convert.ToInt32 first.
                pl.Add(new SqlParameter("@CreateUserID", SessionInfo.UserID));
            }
            strSql.Append(" order by a.UserID");
            DataTable dt = SQLHelper.GetDataSet(strSql.ToString(), pl.ToArray()).Tables[0];
            list.Add(new UserInfo { Id="0",LoginID="请选择"});
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Model.UserInfo model = new Model.UserInfo();
                model.Id = dt.Rows[i]["UserID"].ToString();
                model.LoginID = dt.Rows[i]["LoginID"].ToString();
                list.Add(model);
            }
            return list;
        }

        /// <summary>
        /// Deletes several accounts in one statement from a comma-separated id list. It skips Type
        /// 1 rows and accounts created by other users, and returns true if at least one row was
        /// deleted.
        /// </summary>
        public bool BatchDeleteUser(string ids)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from UserInfo ");
            // Both sides are wrapped in commas so that only whole ids match. str() pads the number
            // to a fixed width, and ltrim strips the leading spaces. For example, with ids "3,12",
            // user 12 searches ",12," in ",3,12," and is found, while user 1 searches ",1," and is
            // not. The list must not contain spaces: in "3, 12" the entry " 12" never equals
            // ",12,".
            strSql.Append(" where charindex(','+ltrim(str(UserID))+',',','+@IDS+',')>0 and CreateUserID=@CreateUserID");
            strSql.Append(" and Type<>1");
            SqlParameter[] parameters =
			{
                new SqlParameter("@IDS", ids),
                new SqlParameter("@CreateUserID", Convert.ToInt32(SessionInfo.UserID))
			};
            

            int rows = SQLHelper.ExecuteNonQuery(strSql.ToString(), parameters);
            return rows > 0;
        }

        /// <summary>
        /// Returns LoginID, UserName, Phone and Remark of every matching account in one unpaged
        /// table. It applies the same Key and MessState filters as GetList and, for non-admins,
        /// keeps only accounts they created.
        /// </summary>
        public DataTable GetExportList(Model.QueryInfo query)
        {
            DataTable dt = new DataTable();
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select a.LoginID,a.UserName,a.Phone,a.Remark ");
            strSql.Append(" from UserInfo a");
            strSql.Append(" where 1=1 ");
            List<SqlParameter> spl = new List<SqlParameter>();
            if (!string.IsNullOrEmpty(query.Key))
            {
                strSql.Append(" and (a.LoginID like @Key");
                strSql.Append(" or a.UserName like @Key)");
                spl.Add(new SqlParameter("@Key", "%" + query.Key + "%"));
            }
            if (!string.IsNullOrEmpty(query.MessState) && query.MessState != "请选择")
            {
                if (query.MessState == "发送成功")
                {
                    strSql.Append(" and a.MessState=@MessState");
                    spl.Add(new SqlParameter("@MessState", query.MessState));
                }
                else
                {
                    strSql.Append(" and a.MessState<>@MessState");
                    spl.Add(new SqlParameter("@MessState", "发送成功"));
                }
            }
            if (!SessionInfo.IsAdmin)
            {
                strSql.Append(" and a.CreateUserID=@CreateUserID");
                spl.Add(new SqlParameter("@CreateUserID", SessionInfo.UserID));
            }

            // Unlike GetList, dots are refused here because the code adds the "a." prefix itself.
            // For example, OrderField "UserName" with OrderBy "desc" gives " order by a.UserName
            // desc", while "a.UserName" fails the pattern and falls back to a.UserID.
            if (!string.IsNullOrEmpty(query.OrderField) && Regex.IsMatch(query.OrderField, @"^\w+$"))
            {
                strSql.Append(" order by a." + query.OrderField + " " + (string.Equals((query.OrderBy ?? "").Trim(), "desc", StringComparison.OrdinalIgnoreCase) ? "desc" : "asc"));
            }
            else
            {
                strSql.Append(" order by a.UserID ");
            }
            dt = SQLHelper.GetDataSet(strSql.ToString(), spl.ToArray()).Tables[0];
            return dt;
        }

        /// <summary>
        /// Sets State to 0 on every account the session user created, except Type 1 rows. The value
        /// is sent as the string "0", and SQL Server converts it to the column's type. Returns
        /// false when no row qualifies.
        /// </summary>
        public bool AllLock()
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update UserInfo set ");
            strSql.Append("State=@State");
            strSql.Append(" where Type<>1 and CreateUserID=@CreateUserID");

            SqlParameter[] parameters = {
					new SqlParameter("@State", "0"),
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
        /// Counterpart of AllLock: writes State 1 to the same set of accounts, with the same Type
        /// and creator conditions.
        /// </summary>
        public bool AllUnLock()
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update UserInfo set ");
            strSql.Append("State=@State");
            strSql.Append(" where Type<>1 and CreateUserID=@CreateUserID");

            SqlParameter[] parameters = {
					new SqlParameter("@State", "1"),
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
        /// Lists each class-subject pair in the classes the session user belongs to, with class,
        /// subject and teacher names and the user's score State. The score join also matches on the
        /// member's UserID, so State comes only from this user's ClassScore row and is NULL when
        /// the user has no score for that subject yet. The WHERE test on e.UserID removes rows for
        /// classes the user is not in.
        /// </summary>
        public DataTable GetSubList(Model.QueryInfo query)
        {
            DataTable dt = new DataTable();
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select a.ClassID,b.ClassName,b.ClassType,a.SubID,c.SubName,a.TeachID,d.TeachName,f.State ");
            strSql.Append(" from ClassSub a left join ClassInfo b on a.ClassID=b.ClassID left join SubjectInfo c on a.SubID=c.SubID left join TeachInfo d on a.TeachID=d.TeachID left join ClassUser e on a.ClassID=e.ClassID left join ClassScore f on a.ClassID=f.ClassID and a.SubID=f.SubID and e.UserID=f.UserID");
            strSql.Append(" where e.UserID=@UserID");
            List<SqlParameter> spl = new List<SqlParameter>();
            spl.Add(new SqlParameter("@UserID", SessionInfo.UserID));

            strSql.Append(" order by a.ClassID");
            dt = SQLHelper.GetDataSet(strSql.ToString(), spl.ToArray()).Tables[0];
            return dt;
        }

        /// <summary>
        /// Works like GetSubList but keeps only classes whose ClassType equals classType. It also
        /// returns ScoreID and State, which are both NULL for subjects where the session user has
        /// no ClassScore row yet.
        /// </summary>
        public DataTable GetClassSubList(string classType)
        {
            DataTable dt = new DataTable();
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select a.ClassID,a.SubID,c.SubName,a.TeachID,d.UserID,e.ScoreID,e.State ");
            strSql.Append(" from ClassSub a left join ClassInfo b on a.ClassID=b.ClassID left join SubjectInfo c on a.SubID=c.SubID left join ClassUser d on a.ClassID=d.ClassID left join ClassScore e on a.ClassID=e.ClassID and a.SubID=e.SubID and d.UserID=e.UserID");
            strSql.Append(" where b.ClassType=@ClassType and d.UserID=@UserID");
            List<SqlParameter> spl = new List<SqlParameter>();
            spl.Add(new SqlParameter("@ClassType", classType));
            spl.Add(new SqlParameter("@UserID", SessionInfo.UserID));
            strSql.Append(" order by a.ClassID");
            dt = SQLHelper.GetDataSet(strSql.ToString(), spl.ToArray()).Tables[0];
            return dt;
        }

        /// <summary>
        /// Returns ClassID and ClassName for every class, ordered by id. The parameter list stays
        /// empty because the query has no filter.
        /// </summary>
        public DataTable GetClassNameList()
        {
            DataTable dt = new DataTable();
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select a.ClassID,a.ClassName");
            strSql.Append("  from ClassInfo a");
            List<SqlParameter> spl = new List<SqlParameter>();
            strSql.Append(" order by a.ClassID");
            dt = SQLHelper.GetDataSet(strSql.ToString(), spl.ToArray()).Tables[0];
            return dt;
        }

        /// <summary>
        /// Lists every template question of the given ObjType with its options and scores, plus the
        /// stored answer for this class, subject and user when there is one. The class, subject and
        /// user tests sit in the join's ON clause, so unanswered questions still come back, with
        /// AnswerID and the UserOpt columns NULL. Moving those tests to WHERE would drop the
        /// unanswered questions.
        /// </summary>
        public DataTable GetUserAnswerList(object tran,int classId, int subId,int userId,string objType)
        {
            DataTable dt = new DataTable();
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select a.TempID,a.TitleText,a.QuesType,a.Opt1,a.Sco1,a.Opt2,a.Sco2,a.Opt3,a.Sco3,a.Opt4,a.Sco4,b.AnswerID,b.UserOpt1,b.UserOpt2,b.UserOpt3,b.UserOpt4,b.UserAdvice");
            strSql.Append("  from TempInfo a left join UserAnswer b on a.TempID=b.TempID and b.ClassID=@ClassID and b.SubID=@SubID and b.UserID=@UserID");
            strSql.Append(" where a.ObjType=@ObjType");        
            List<SqlParameter> spl = new List<SqlParameter>();
            spl.Add(new SqlParameter("@ClassID", classId));
            spl.Add(new SqlParameter("@SubID", subId));
            spl.Add(new SqlParameter("@UserID", userId));
            spl.Add(new SqlParameter("@ObjType", objType));
            strSql.Append(" order by a.TempID");
            dt = SQLHelper.GetDataSet(strSql.ToString(), spl.ToArray()).Tables[0];
            return dt;
        }

        /// <summary>
        /// Inserts a ClassScore row for a class, subject and user, and leaves ScoreID to the
        /// database. The key is not checked here; ExistsScore performs that count.
        /// </summary>
        public bool AddScore(object tran, Model.ClassScoreInfo model)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into ClassScore(");
            strSql.Append("ClassID,SubID,UserID,Score,State,CreateDate");
            strSql.Append(") values (");
            strSql.Append("@ClassID,@SubID,@UserID,@Score,@State,@CreateDate");
            strSql.Append(") ");

            SqlParameter[] parameters = {
					new SqlParameter("@ClassID", SqlDbType.Int,4),
					new SqlParameter("@SubID", SqlDbType.Int,4),
                    new SqlParameter("@UserID", SqlDbType.Int,4),
					new SqlParameter("@Score", SqlDbType.Float,8),
					new SqlParameter("@State", SqlDbType.TinyInt,1),
					new SqlParameter("@CreateDate", SqlDbType.Date,3)};
            parameters[0].Value = model.ClassID;
            parameters[1].Value = model.SubID;
            parameters[2].Value = model.UserID;
            parameters[3].Value = model.Score;
            parameters[4].Value = model.State;
            // As in Add, the Date type keeps only the calendar date of CreateDate.
            parameters[5].Value = model.CreateDate;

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
        /// Rewrites class, subject, user, Score and State on the row identified by ScoreID, and
        /// leaves CreateDate as inserted. The model must carry the ScoreID that GetScoreModel or
        /// GetScoreModelByKey returns; with an unknown id no row changes and false is returned.
        /// </summary>
        public bool UpdateScore(object tran, Model.ClassScoreInfo model)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update ClassScore set ");
            strSql.Append("ClassID=@ClassID,");
            strSql.Append("SubID=@SubID,");
            strSql.Append("UserID=@UserID,");
            strSql.Append("Score=@Score,");
            strSql.Append("State=@State");
            strSql.Append(" where ScoreID=@ScoreID");
            SqlParameter[] parameters = {
					new SqlParameter("@ScoreID", SqlDbType.Int,4),
					new SqlParameter("@ClassID", SqlDbType.Int,4),
					new SqlParameter("@SubID", SqlDbType.Int,4),
					new SqlParameter("@UserID", SqlDbType.Int,4),
					new SqlParameter("@Score", SqlDbType.Float,8),
					new SqlParameter("@State", SqlDbType.TinyInt,1)};
            parameters[0].Value = model.ScoreID;
            parameters[1].Value = model.ClassID;
            parameters[2].Value = model.SubID;
            parameters[3].Value = model.UserID;
            parameters[4].Value = model.Score;
            parameters[5].Value = model.State;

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
        /// Inserts one UserAnswer row holding four option texts, each VarChar(30), with their
        /// integer scores and an advice text of up to 1000 characters. AnswerID is left to the
        /// database.
        /// </summary>
        public bool AddAnswer(object tran, Model.UserAnswerInfo model)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into UserAnswer(");
            strSql.Append("ClassID,SubID,UserID,TempID,UserOpt1,UserSco1,UserOpt2,UserSco2,UserOpt3,UserSco3,UserOpt4,UserSco4,UserAdvice");
            strSql.Append(") values (");
            strSql.Append("@ClassID,@SubID,@UserID,@TempID,@UserOpt1,@UserSco1,@UserOpt2,@UserSco2,@UserOpt3,@UserSco3,@UserOpt4,@UserSco4,@UserAdvice");
            strSql.Append(") ");

            SqlParameter[] parameters = {
					new SqlParameter("@ClassID", SqlDbType.Int,4),
					new SqlParameter("@SubID", SqlDbType.Int,4),
                    new SqlParameter("@UserID", SqlDbType.Int,4),
					new SqlParameter("@TempID", SqlDbType.Int,4),
					new SqlParameter("@UserOpt1", SqlDbType.VarChar,30),
					new SqlParameter("@UserSco1", SqlDbType.Int,4),
					new SqlParameter("@UserOpt2", SqlDbType.VarChar,30),
					new SqlParameter("@UserSco2", SqlDbType.Int,4),
					new SqlParameter("@UserOpt3", SqlDbType.VarChar,30),
					new SqlParameter("@UserSco3", SqlDbType.Int,4),
                    new SqlParameter("@UserOpt4", SqlDbType.VarChar,30),
					new SqlParameter("@UserSco4", SqlDbType.Int,4),
                    new SqlParameter("@UserAdvice", SqlDbType.VarChar,1000)};
            parameters[0].Value = model.ClassID;
            parameters[1].Value = model.SubID;
            parameters[2].Value = model.UserID;
            parameters[3].Value = model.TempID;
            parameters[4].Value = model.UserOpt1;
            parameters[5].Value = model.UserSco1;
            parameters[6].Value = model.UserOpt2;
            parameters[7].Value = model.UserSco2;
            parameters[8].Value = model.UserOpt3;
            parameters[9].Value = model.UserSco3;
            parameters[10].Value = model.UserOpt4;
            parameters[11].Value = model.UserSco4;
            parameters[12].Value = model.UserAdvice;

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
        /// Rewrites every column of the answer identified by AnswerID, including its class,
        /// subject, user and template key. Any field left at its default in the model overwrites
        /// the stored value.
        /// </summary>
        public bool UpdateAnswer(object tran, Model.UserAnswerInfo model)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update UserAnswer set ");
            strSql.Append("ClassID=@ClassID,");
            strSql.Append("SubID=@SubID,");
            strSql.Append("UserID=@UserID,");
            strSql.Append("TempID=@TempID,");
            strSql.Append("UserOpt1=@UserOpt1,");
            strSql.Append("UserSco1=@UserSco1,");
            strSql.Append("UserOpt2=@UserOpt2,");
            strSql.Append("UserSco2=@UserSco2,");
            strSql.Append("UserOpt3=@UserOpt3,");
            strSql.Append("UserSco3=@UserSco3,");
            strSql.Append("UserOpt4=@UserOpt4,");
            strSql.Append("UserSco4=@UserSco4,");
            strSql.Append("UserAdvice=@UserAdvice");
            strSql.Append(" where AnswerID=@AnswerID");
            SqlParameter[] parameters = {
					new SqlParameter("@AnswerID", SqlDbType.Int,4),
					new SqlParameter("@ClassID", SqlDbType.Int,4),
					new SqlParameter("@SubID", SqlDbType.Int,4),
					new SqlParameter("@UserID", SqlDbType.Int,4),
					new SqlParameter("@TempID", SqlDbType.Int,4),
					new SqlParameter("@UserOpt1", SqlDbType.VarChar,30),
					new SqlParameter("@UserSco1", SqlDbType.Int,4),
					new SqlParameter("@UserOpt2", SqlDbType.VarChar,30),
					new SqlParameter("@UserSco2", SqlDbType.Int,4),
					new SqlParameter("@UserOpt3", SqlDbType.VarChar,30),
					new SqlParameter("@UserSco3", SqlDbType.Int,4),
                    new SqlParameter("@UserOpt4", SqlDbType.VarChar,30),
					new SqlParameter("@UserSco4", SqlDbType.Int,4),
                    new SqlParameter("@UserAdvice", SqlDbType.VarChar,1000)};
            parameters[0].Value = model.AnswerID;
            parameters[1].Value = model.ClassID;
            parameters[2].Value = model.SubID;
            parameters[3].Value = model.UserID;
            parameters[4].Value = model.TempID;
            parameters[5].Value = model.UserOpt1;
            parameters[6].Value = model.UserSco1;
            parameters[7].Value = model.UserOpt2;
            parameters[8].Value = model.UserSco2;
            parameters[9].Value = model.UserOpt3;
            parameters[10].Value = model.UserSco3;
            parameters[11].Value = model.UserOpt4;
            parameters[12].Value = model.UserSco4;
            parameters[13].Value = model.UserAdvice;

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
        #endregion  成员方法
    }
}
