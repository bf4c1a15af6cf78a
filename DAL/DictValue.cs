/*
 * Reads and writes the DictValue table and lists DictKey, with parameterized SQL through
 * SQLHelper. The writes in DictValue share the Fields and Key parameter builders and succeed when
 * a row is affected. GetModel maps a single row by hand, and GetList hands its select, condition,
 * parameters and order to Tools.GetPagerList for paging. DictKey returns all keys in KeyID order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Text.RegularExpressions;
using Model;
using Utility;

namespace DAL
{
    /// <summary>
    /// Data access for DictValue, the values listed under each DictKey. tran must be a SqlTransaction
    /// or null.
    /// </summary>
    public class DictValue
    {
        public bool Add(object tran, Model.DictValueInfo model)
        {
            return SQLHelper.ExecuteNonQuery((SqlTransaction)tran, "insert into DictValue(KeyID,ValueName,Remark) values (@KeyID,@ValueName,@Remark)", Fields(model)) > 0;
        }

        public bool Update(object tran, Model.DictValueInfo model)
        {
            List<SqlParameter> parameters = new List<SqlParameter>(Fields(model));
            // The @ValueID key is added after the three field parameters; SQL Server binds them by
            // name.
            parameters.Add(Key(model.ValueID)[0]);
            return SQLHelper.ExecuteNonQuery((SqlTransaction)tran, "update DictValue set KeyID=@KeyID,ValueName=@ValueName,Remark=@Remark where ValueID=@ValueID", parameters.ToArray()) > 0;
        }

        public bool Delete(object tran, int valueId)
        {
            return SQLHelper.ExecuteNonQuery((SqlTransaction)tran, "delete from DictValue where ValueID=@ValueID", Key(valueId)) > 0;
        }

        public Model.DictValueInfo GetModel(object tran, int valueId)
        {
            DataSet ds = SQLHelper.GetDataSet((SqlTransaction)tran, "select ValueID,KeyID,ValueName,Remark from DictValue where ValueID=@ValueID", Key(valueId));
            // An unknown ValueID gives null.
            if (ds.Tables[0].Rows.Count == 0)
            {
                return null;
            }
            DataRow row = ds.Tables[0].Rows[0];
            Model.DictValueInfo model = new Model.DictValueInfo();
            model.ValueID = int.Parse(row["ValueID"].ToString());
            model.KeyID = int.Parse(row["KeyID"].ToString());
            model.ValueName = row["ValueName"].ToString();
            model.Remark = row["Remark"].ToString();
            return model;
        }

        /// <summary>
        /// A page of values with their key's name, of one key when KeyID is given and not "0"; Key
        /// matches the value.
        /// </summary>
        public DataTable GetList(QueryInfo query)
        {
            StringBuilder strSql = new StringBuilder();
            // The left join keeps values whose KeyID has no DictKey row, with a null KeyName.
            strSql.Append("select a.ValueID,a.KeyID,b.KeyName,a.ValueName,a.Remark from DictValue a left join DictKey b on a.KeyID=b.KeyID");
            // The condition is built without the "where" keyword and starts with "1=1" so each
            // filter can append " and ..."; GetPagerList receives it separately from the select.
            string where = " 1=1";
            List<SqlParameter> parameters = new List<SqlParameter>();
            // An empty KeyID and "0" both mean every key; the id stays a string and goes in as a
            // parameter.
            if (!string.IsNullOrEmpty(query.KeyID) && query.KeyID != "0")
            {
                where += " and a.KeyID=@KeyID";
                parameters.Add(new SqlParameter("@KeyID", query.KeyID));
            }
            if (!string.IsNullOrEmpty(query.Key))
            {
                where += " and a.ValueName like @Key";
                // The search text is wrapped in % for a substring match on ValueName.
                parameters.Add(new SqlParameter("@Key", "%" + query.Key + "%"));
            }
            string order = "ValueID";
            // Only a single word of letters, digits or underscores is accepted as the sort column,
            // because it is pasted into the SQL text; anything else keeps the default ValueID
            // order.
            if (!string.IsNullOrEmpty(query.OrderField) && Regex.IsMatch(query.OrderField, @"^\w+$"))
            {
                // OrderBy is trimmed and compared without case, so " DESC " gives descending and
                // any other value, null included, gives ascending; e.g. OrderField "ValueName"
                // with OrderBy "Desc" gives "ValueName desc".
                order = query.OrderField + (string.Equals((query.OrderBy ?? "").Trim(), "desc", StringComparison.OrdinalIgnoreCase) ? " desc" : " asc");
            }
            return Tools.GetPagerList(null, strSql.ToString(), where, parameters, order, query.Limit, query.Page);
        }

        private static SqlParameter[] Fields(Model.DictValueInfo model)
        {
            return new SqlParameter[] {
                new SqlParameter("@KeyID", SqlDbType.Int, 4) { Value = model.KeyID },
                new SqlParameter("@ValueName", SqlDbType.VarChar, 50) { Value = model.ValueName },
                new SqlParameter("@Remark", SqlDbType.VarChar, 200) { Value = model.Remark } };
        }

        private static SqlParameter[] Key(int valueId)
        {
            return new SqlParameter[] { new SqlParameter("@ValueID", SqlDbType.Int, 4) { Value = valueId } };
        }
    }

    /// <summary>
    /// Data access for DictKey, the names of the dictionaries.
    /// </summary>
    public class DictKey
    {
        public DataTable GetAll()
        {
            // All keys come back in one unpaged table.
            return SQLHelper.GetDataSet("select KeyID,KeyName from DictKey order by KeyID").Tables[0];
        }
    }
}
