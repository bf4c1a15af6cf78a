/*
 * Sends an in-memory workbook to the browser as a downloadable .xls file, replacing any buffered
 * page output.
 */
using System.Linq;
using System.Web;
using System.Text;
using System.IO;

namespace UI.App_Start
{
    public static class ResponseExtend
    {
        public static void ToExcel(this HttpResponseBase response, string fileName, MemoryStream ms)
        {
            response.ContentType = "application/vnd.ms-excel;charset=utf-8";
            response.HeaderEncoding = Encoding.UTF8;

            // The name is URL-encoded so non-ASCII characters survive the header, and callers pass
            // it without an extension.
            response.AddHeader("Content-Disposition", "attachment; filename=" + HttpUtility.UrlEncode(fileName) + ".xls"); 
            response.Clear();
            response.BinaryWrite(ms.ToArray());
            response.Flush();
            response.End();
        }
    }
}
