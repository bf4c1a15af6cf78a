using System;
using System.Data.SqlClient;
using System.IO;
using Newtonsoft.Json;

namespace BLL
{
    public class Tools
    {
        /// <summary>
        /// The message shown to the user for a failed operation.
        /// </summary>
        public string GetErrorInfo(Exception ex)
        {
            return ex.Message;
        }

        /// <summary>
        /// Runs a batch of statements, inside tran when it is given; true when it changed a row.
        /// </summary>
        public bool ExecuteSql(object tran, string sql)
        {
            return Utility.SQLHelper.ExecuteNonQuery((SqlTransaction)tran, sql) > 0;
        }

        /// <summary>
        /// Reads JavaScript-style object text (such as unquoted keys) and writes it back as indented JSON.
        /// </summary>
        public string ConvertJsonString(string str)
        {
            JsonSerializer serializer = new JsonSerializer();
            object obj = serializer.Deserialize(new JsonTextReader(new StringReader(str)));
            StringWriter writer = new StringWriter();
            serializer.Serialize(new JsonTextWriter(writer) { Formatting = Formatting.Indented }, obj);
            return writer.ToString();
        }
    }
}
