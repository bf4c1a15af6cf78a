/*
 * Wraps the current HttpContext so that a controller's request carries one uploaded .xls workbook
 * built from string rows. Upload replaces only Request, UploadRequest replaces only Files,
 * UploadFiles answers the one file for an int index, and UploadWorkbook holds the workbook bytes.
 * Post attaches this context to a controller and returns it for the call to Import.
 */
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace Tests
{
    /// <summary>
    /// A request that uploads one workbook, as the import buttons post it.
    /// </summary>
    internal class Upload : HttpContextWrapper
    {
        private readonly HttpRequestBase request;

        /// <summary>
        /// HttpContext.Current must be set when this runs, since both the wrapper and the request
        /// wrapper are built from it.
        /// </summary>
        public Upload(string[][] rows) : base(HttpContext.Current)
        {
            request = new UploadRequest(HttpContext.Current.Request, new UploadFiles(new UploadWorkbook(rows)));
        }

        public override HttpRequestBase Request => request;

        public static T Post<T>(T controller, params string[][] rows) where T : Controller
        {
            // The RouteData is empty, and the controller comes back as the same object so Import
            // can be chained.
            controller.ControllerContext = new ControllerContext(new Upload(rows), new RouteData(), controller);
            return controller;
        }

        private class UploadRequest : HttpRequestWrapper
        {
            private readonly HttpFileCollectionBase files;
            public UploadRequest(HttpRequest request, HttpFileCollectionBase files) : base(request) { this.files = files; }
            public override HttpFileCollectionBase Files => files;
        }

        private class UploadFiles : HttpFileCollectionBase
        {
            private readonly HttpPostedFileBase file;
            public UploadFiles(HttpPostedFileBase file) { this.file = file; }
            /// <summary>
            /// Count is 1, and any int index returns the same file.
            /// </summary>
            public override int Count => 1;
            public override HttpPostedFileBase this[int index] => file;
        }

        private class UploadWorkbook : HttpPostedFileBase
        {
            private readonly byte[] data;

            /// <summary>
            /// Each string array becomes one row of text cells in an HSSF (.xls) sheet, with the
            /// first array as the header.
            /// </summary>
            public UploadWorkbook(string[][] rows)
            {
                IWorkbook workbook = new HSSFWorkbook();
                ISheet sheet = workbook.CreateSheet("Sheet1");
                for (int r = 0; r < rows.Length; r++)
                {
                    IRow row = sheet.CreateRow(r);
                    for (int c = 0; c < rows[r].Length; c++)
                    {
                        row.CreateCell(c).SetCellValue(rows[r][c]);
                    }
                }
                MemoryStream stream = new MemoryStream();
                workbook.Write(stream);
                data = stream.ToArray();
            }

            public override string FileName => "import.xls";
            /// <summary>
            /// The held bytes are written unchanged to whatever path the caller passes.
            /// </summary>
            public override void SaveAs(string filename) => File.WriteAllBytes(filename, data);
        }
    }
}
