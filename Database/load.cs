// Loads a T-SQL script into the database batch by batch, as sqlcmd does: the batches are
// separated by lines that hold only GO. Run by run.sh with csharp (Mono's C# shell):
//   SQL_FILE=Database/schema.sql SQL_CONNECTION="..." csharp -r:System.Data Database/load.cs
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;

var connection = new SqlConnection(Environment.GetEnvironmentVariable("SQL_CONNECTION"));
connection.Open();
foreach (string batch in Regex.Split(File.ReadAllText(Environment.GetEnvironmentVariable("SQL_FILE")), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
{
    if (batch.Trim().Length > 0)
    {
        new SqlCommand(batch, connection).ExecuteNonQuery();
    }
}
connection.Close();
