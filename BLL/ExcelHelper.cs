/*
 * Builds legacy .xls workbooks with NPOI from a DataTable, and reads Excel files back into a
 * DataSet through OLE DB. The three writers use the same layout. Row 0 holds the headers, either
 * the caller's titles or the column names. Each DataTable row i goes to sheet row i+1, and every
 * cell holds the text of its field under one shared style with a 10-point font. GetExcelStream
 * returns the bytes in memory, ExportExcel sends them to the browser as an attachment, and
 * SaveErrorExcel writes them to a file under the application folder and returns its path.
 * ExcelToDataSet loads every sheet into its own table and returns null on any failure.
 */
using System;
using System.IO;
using System.Data;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using System.Web;
using System.Data.OleDb;

namespace BLL
{
    /// <summary>
    /// Excel帮助类
    /// </summary>
    public class ExcelHelper
    {
        /// <summary>
        /// 获取Excel流
        /// </summary>
        /// <param name="dt">DataTable数据源</param>
        /// <param name="sheetName">Sheet名称</param>
        /// <param name="widths">列宽，为null时自动计算</param>
        /// <returns></returns>
        public static MemoryStream GetExcelStream(DataTable dt, string sheetName, string[] titles = null, int[] widths = null)
        {
            // HSSFWorkbook produces the binary Excel 97-2003 format, which matches the ".xls"
            // extension used elsewhere in this class.
            IWorkbook workbook = new HSSFWorkbook();
            ISheet sheet = workbook.CreateSheet(sheetName);

            // One style object is created per workbook and assigned to every header and data cell,
            // so changing it here changes the look of the whole sheet.
            ICellStyle cs = workbook.CreateCellStyle();
            var ft = workbook.CreateFont();    //设置字体
            ft.FontName = "宋体";             //设置字体名称
            ft.FontHeightInPoints = 10;        //设置字体大小
            cs.SetFont(ft);                    //将字体与格式对象相绑定
            #region  边框
            cs.BorderLeft = BorderStyle.Thin;   //左边
            cs.BorderRight = BorderStyle.Thin;  //右边
            cs.BorderTop = BorderStyle.Thin;    //顶部
            cs.BorderBottom = BorderStyle.Thin; //底部
            #endregion
            cs.VerticalAlignment = VerticalAlignment.Center;  //垂直居中

            // SetColumnWidth counts in 1/256 of a character width, so a width of 20 becomes 5120.
            // When widths is null, no column width is set at all.
            if (widths != null)
            {
                //设置列的宽度
                for (int i = 0; i < widths.Length; i++)
                {
                    //设置列宽
                    sheet.SetColumnWidth(i, widths[i] * 256);
                }
            }
            //设置头
            IRow row0 = sheet.CreateRow(0);
            // Caller titles replace the column names. If there are fewer titles than columns, the
            // extra data columns get no header cell. If there are more titles, the extra headers
            // sit over empty columns.
            if (titles != null)
            {
                for (int i = 0; i < titles.Length; i++)
                {
                    // Cells[i] finds the cell just created, because cells are added in order
                    // starting at index 0.
                    row0.CreateCell(i).SetCellValue(titles[i].ToString());
                    row0.Cells[i].CellStyle = cs;
                }
            }
            else
            {
                 for (int i = 0; i < dt.Columns.Count; i++)
                 {
                     row0.CreateCell(i).SetCellValue(dt.Columns[i].ToString());
                     row0.Cells[i].CellStyle = cs;
                 }
            }
            //设置值
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Data starts at sheet row 1 because row 0 holds the headers.
                IRow row = sheet.CreateRow(i + 1);
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    // Every value is written as text through ToString, so numbers and dates lose
                    // their type in Excel, and DBNull becomes an empty string.
                    row.CreateCell(j).SetCellValue(dt.Rows[i][j].ToString());
                    row.Cells[j].CellStyle = cs;
                }
            }
            MemoryStream stream = new MemoryStream();
            workbook.Write(stream);
            // The stream is rewound so the caller can read it from the start. The caller owns the
            // stream and must dispose it.
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// 导出Excel
        /// </summary>
        /// <param name="dt">DataTable数据源</param>
        /// <param name="sheetName">Sheet名称</param>
        /// <param name="fileName">导出的文件名</param>
        /// <param name="widths">列宽，为null时自动计算</param>
        public static void ExportExcel(DataTable dt, string sheetName, string fileName, string[] titles = null, int[] widths = null)
        {
            // Builds the same sheet as GetExcelStream, except that cells are also centred
            // horizontally, and then writes the bytes to the current HTTP response.
            IWorkbook workbook = new HSSFWorkbook();
            ISheet sheet = workbook.CreateSheet(sheetName);

            ICellStyle cs = workbook.CreateCellStyle();
            var ft = workbook.CreateFont();    //设置字体
            ft.FontName = "宋体";             //设置字体名称
            ft.FontHeightInPoints = 10;        //设置字体大小
            cs.SetFont(ft);                    //将字体与格式对象相绑定
            #region  边框
            cs.BorderLeft = BorderStyle.Thin;   //左边
            cs.BorderRight = BorderStyle.Thin;  //右边
            cs.BorderTop = BorderStyle.Thin;    //顶部
            cs.BorderBottom = BorderStyle.Thin; //底部
            #endregion
            cs.VerticalAlignment = VerticalAlignment.Center;  //垂直居中
            cs.Alignment = HorizontalAlignment.Center;//水平居中

             if (widths != null)
             {
                 //设置列的宽度
                 for (int i = 0; i < widths.Length; i++)
                 {
                     //设置列宽
                     sheet.SetColumnWidth(i, widths[i] * 256);
                 }
             }
            //设置头
            IRow row0 = sheet.CreateRow(0);
            if (titles != null)
            {
                for (int i = 0; i < titles.Length; i++)
                {
                    row0.CreateCell(i).SetCellValue(titles[i].ToString());
                    row0.Cells[i].CellStyle = cs;
                }
            }
            else
            {
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                row0.CreateCell(i).SetCellValue(dt.Columns[i].ToString());
                row0.Cells[i].CellStyle = cs;
            }
            }
            //设置值
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                IRow row = sheet.CreateRow(i + 1);
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    row.CreateCell(j).SetCellValue(dt.Rows[i][j].ToString());
                    row.Cells[j].CellStyle = cs;
                }
            }
            using (MemoryStream stream = new MemoryStream())
            {
                workbook.Write(stream);

                try
                {
                    HttpContext.Current.Response.ContentType = "application/vnd.ms-excel;charset=utf-8";
                    HttpContext.Current.Response.HeaderEncoding = System.Text.Encoding.UTF8;
                    // The file name is URL-encoded so that non-ASCII names survive in the header,
                    // and ".xls" is always appended, so fileName should not include an extension.
                    HttpContext.Current.Response.AddHeader("Content-Disposition", "attachment; filename=" + HttpUtility.UrlEncode(fileName) + ".xls");
                    HttpContext.Current.Response.Clear();
                    // The whole workbook is copied out of the stream with ToArray and written in
                    // one call.
                    HttpContext.Current.Response.BinaryWrite(stream.ToArray());
                    HttpContext.Current.Response.Flush();
                    // In ASP.NET, Response.End stops the request by raising ThreadAbortException.
                    // The catch below rethrows it unchanged, so no code after this call runs.
                    HttpContext.Current.Response.End();
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>  
        /// 将Excel导入到DataSet中
        /// </summary>  
        /// <param name="path">Excel路径</param>  
        /// <returns>DataSet</returns>  
        public static DataSet ExcelToDataSet(string path)
        {
            try
            {
                string connStr = "";
                // Any path that contains ".xlsx", checked without regard to case, uses the ACE
                // 12.0 provider. All other paths use Jet 4.0 with Excel 8.0 (.xls). In both cases
                // HDR=Yes turns the first row into column names, and IMEX=1 reads mixed-type
                // columns as text.
                if (path.ToLower().Contains(".xlsx"))
                {
                    connStr = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + path + ";Extended Properties='Excel 12.0;HDR=Yes;IMEX=1'"; 
                }
                else
                {
                    connStr = "Provider=Microsoft.Jet.OLEDB.4.0;" + "Data Source=" + path + ";Extended Properties='Excel 8.0;HDR=Yes;IMEX=1'";
                }

                using (OleDbConnection Conn = new OleDbConnection(connStr))
                {
                    Conn.Open();
                    // Each row of this schema table describes one sheet or named range, and column
                    // 2 holds its TABLE_NAME.
                    DataTable dtSheetName = Conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);  //获取Excel的所有Sheet名称  
                    DataSet ds = new DataSet();
                    string strExcel = string.Empty;
                    string sheetName = string.Empty;

                    //对原有的Excel进行读取操作  
                    for (int i = 0; i < dtSheetName.Rows.Count; i++)
                    {
                        sheetName = Convert.ToString(dtSheetName.Rows[i][2]);
                        // Names that contain spaces or other special characters come back wrapped
                        // in single quotes. For example, "'My Sheet$'" has its last quote at index
                        // 10, so Substring(1, 9) gives "My Sheet$".
                        if (sheetName.IndexOf("'") == 0 && sheetName.Substring(sheetName.Length - 1, 1) == "'")
                        {
                            sheetName = sheetName.Substring(1, sheetName.LastIndexOf("'") - 1);
                        }

                        // The name keeps its trailing "$", which marks a whole sheet in the Excel
                        // OLE DB providers, and the square brackets quote it.
                        strExcel = "select * from [" + sheetName + "] ";
                        OleDbDataAdapter odda = new OleDbDataAdapter(strExcel, Conn);
                        // Each sheet fills a DataTable named after the sheet, so callers can look
                        // up ds.Tables[sheetName].
                        odda.Fill(ds, sheetName);
                    }

                    Conn.Close();
                    return ds;
                }
            }
            catch (Exception)
            {
                // Every failure returns null, whether from a missing provider, a bad path or a
                // locked file, so callers must check for null.
                return null;
            }
        }

        /// <summary>
        ///导入出错数据到Excel
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="sheetName"></param>
        /// <returns></returns>
        public static string SaveErrorExcel(DataTable dt, string sheetName)
        {
            //设置文件名
            string virtualPath = "\\Content\\upload\\error\\" + Guid.NewGuid().ToString().Replace("-", "") + ".xls";

            // 判断是否存在路径，如果不存在则创建
            if (!System.IO.Directory.Exists(HttpContext.Current.Request.PhysicalApplicationPath + "\\Content\\upload\\error\\"))
            {
                // The folder is created on first use, below the physical root of the application.
                System.IO.Directory.CreateDirectory(HttpContext.Current.Request.PhysicalApplicationPath + "\\Content\\upload\\error\\");
            }

            // The layout matches the other writers but has no borders, and column widths are fixed
            // rather than passed in.
            IWorkbook workbook = new HSSFWorkbook();
            ISheet sheet = workbook.CreateSheet(sheetName);

            ICellStyle cs = workbook.CreateCellStyle();
            IFont ft = workbook.CreateFont();    //设置字体
            ft.FontName = "宋体";             //设置字体名称
            ft.FontHeightInPoints = 10;        //设置字体大小
            cs.SetFont(ft);                    //将字体与格式对象相绑定
            cs.VerticalAlignment = VerticalAlignment.Center;  //垂直居中
            cs.Alignment = HorizontalAlignment.Center;//水平居中

            //设置头
            IRow row0 = sheet.CreateRow(0);
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                row0.CreateCell(i).SetCellValue(dt.Columns[i].ToString());
                row0.Cells[i].CellStyle = cs;
                // The last column is 15 * 512 = 7680 units, about 30 characters wide. Every other
                // column is 9 * 512 = 4608 units, about 18 characters wide.
                if (i == (dt.Columns.Count - 1))
                {
                    sheet.SetColumnWidth(i, 15 * 512);
                }
                else
                {
                    sheet.SetColumnWidth(i, 9 * 512);
                }
            }

            //设置值
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                IRow row = sheet.CreateRow(i + 1);
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    row.CreateCell(j).SetCellValue(dt.Rows[i][j].ToString());
                    row.Cells[j].CellStyle = cs;
                }
            }
            // The GUID without hyphens gives each call a new 32-character file name, so
            // FileMode.Create does not overwrite an earlier export in practice.
            using (FileStream fileStream = new FileStream(HttpContext.Current.Request.PhysicalApplicationPath + virtualPath, FileMode.Create))
            {
                workbook.Write(fileStream);
            }
            return HttpContext.Current.Request.ApplicationPath.TrimEnd('/') + virtualPath;
        }
    }
}
