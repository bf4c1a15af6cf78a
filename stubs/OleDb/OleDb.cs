// Stand-in for the Jet 4.0 / ACE 12.0 OLE DB provider that ExcelHelper.ExcelToDataSet opens: Mono's
// OleDbConnection throws NotImplementedException (and its finalizer then ends the process). Only the
// members ExcelToDataSet calls; the workbook (.xls or .xlsx) is read with NPOI. BLL compiles this file
// beside ExcelHelper.cs when it is not built on Windows, and these types win over System.Data's.
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using NPOI.SS.UserModel;

namespace System.Data.OleDb
{
    public static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
    }

    public class OleDbConnection : IDisposable
    {
        private readonly string path;
        internal bool HasHeader { get; }
        internal IWorkbook Workbook { get; private set; }

        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            path = (string)builder["Data Source"];
            HasHeader = !((string)builder["Extended Properties"]).Replace(" ", "").ToUpperInvariant().Contains("HDR=NO");
        }

        public void Open()
        {
            using (FileStream stream = File.OpenRead(path))
            {
                Workbook = WorkbookFactory.Create(stream);
            }
        }

        public void Close()
        {
            Workbook = null;
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// The sheets as the provider lists them: TABLE_NAME (column 2) is the sheet's name and a $, quoted
        /// when the name holds a space, in order of name.
        /// </summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            DataTable table = new DataTable("Tables");
            foreach (string column in new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "TABLE_TYPE" })
            {
                table.Columns.Add(column);
            }
            List<string> names = new List<string>();
            for (int i = 0; i < Workbook.NumberOfSheets; i++)
            {
                string name = Workbook.GetSheetName(i) + "$";
                names.Add(name.IndexOfAny(new[] { ' ', '-', '(', ')' }) >= 0 ? "'" + name + "'" : name);
            }
            names.Sort(StringComparer.OrdinalIgnoreCase);
            foreach (string name in names)
            {
                table.Rows.Add(null, null, name, "TABLE");
            }
            return table;
        }
    }

    public class OleDbDataAdapter
    {
        private readonly string sheet;
        private readonly OleDbConnection connection;

        /// <summary>Takes "select * from [Sheet1$]".</summary>
        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            int open = selectCommandText.IndexOf('['), close = selectCommandText.LastIndexOf(']');
            sheet = selectCommandText.Substring(open + 1, close - open - 1).TrimEnd('$');
            connection = selectConnection;
        }

        /// <summary>
        /// Adds the sheet's cells as text (IMEX=1), the first row naming the columns when HDR=Yes
        /// (F1, F2, ... otherwise or where a title is empty); empty cells are DBNull, empty rows are left out.
        /// </summary>
        public int Fill(DataSet dataSet, string srcTable)
        {
            ISheet source = connection.Workbook.GetSheet(sheet);
            DataFormatter formatter = new DataFormatter();
            DataTable table = new DataTable(srcTable);
            int first = source.FirstRowNum, width = 0;
            for (int r = first; r <= source.LastRowNum; r++)
            {
                IRow row = source.GetRow(r);
                width = Math.Max(width, row == null ? 0 : row.LastCellNum);
            }
            IRow header = connection.HasHeader ? source.GetRow(first) : null;
            for (int c = 0; c < width; c++)
            {
                string title = header == null ? "" : formatter.FormatCellValue(header.GetCell(c)).Trim();
                table.Columns.Add(title == "" || table.Columns.Contains(title) ? "F" + (c + 1) : title, typeof(string));
            }
            for (int r = connection.HasHeader ? first + 1 : first; r <= source.LastRowNum; r++)
            {
                IRow row = source.GetRow(r);
                if (row == null)
                {
                    continue;
                }
                object[] values = new object[width];
                bool empty = true;
                for (int c = 0; c < width; c++)
                {
                    string text = formatter.FormatCellValue(row.GetCell(c));
                    values[c] = text == "" ? (object)DBNull.Value : text;
                    empty &= text == "";
                }
                if (!empty)
                {
                    table.Rows.Add(values);
                }
            }
            dataSet.Tables.Add(table);
            return table.Rows.Count;
        }
    }
}
