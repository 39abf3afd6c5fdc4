/*
 * Serves a POST endpoint that gathers the PDFs for a company id and a list of PoNumbers and
 * returns them merged into one PDF attachment. The controller hands the request to a
 * PoNumberPDFMerger, whose Print first posts the inputs to a remote plugin API to get PDF URLs,
 * then downloads each URL and appends its pages into one in-memory PDF, read back through
 * getBytes. Each step writes progress lines to a per-day text log through LogFile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using iTextSharp;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.IO;
using System.Net.Http;
using System.Net;
using System.Net.Http.Headers;
using Newtonsoft.Json;

using MiveLor.Properties;

namespace MiveLor.Controllers
{
    public static class LogFile
    {
        /// <summary>
        /// Builds C:\BradelinApi\log\&lt;yyyy-MM&gt;\Log&lt;yyyy-MM-dd&gt;.txt from the local
        /// clock, creating the folders first so callers can append without checking directories.
        /// </summary>
        public static string GetLogPath()
        {
            string date = DateTime.Now.ToString("yyyy-MM-dd");
            string monthYear = DateTime.Now.ToString("yyyy-MM");
            var baseDir = @"C:\BradelinApi";
            var path = Path.Combine(baseDir, @"log\" + monthYear);
            if(!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            var tempPathDir = Path.Combine(baseDir, "temp");
            if(!Directory.Exists(tempPathDir))
            {
                Directory.CreateDirectory(tempPathDir);
            }
            return Path.Combine(path, "Log" + date + ".txt");
        }

        /// <summary>
        /// Appends the text on a new line after the local time; any failure, including one in
        /// GetLogPath, is swallowed so logging never breaks the caller.
        /// </summary>
        public static void LogContent(this string str)
        {
            try
            {
                string LogPath = GetLogPath();
                File.AppendAllText(LogPath, "\r\n" + DateTime.Now.ToString() + " : " + str);
            }
            catch (Exception)
            {

            }

        }
    }


    [RoutePrefix("api/BradelinAPI")]
    public class BradelinAPIController : ApiController
    {

        /// <summary>
        /// Any exception, such as a null body or a failed remote call, is logged and turned into a
        /// bare 500, as is a Print that returns false; only a full merge gives 200 with the PDF as
        /// attachment PoNumber.pdf.
        /// </summary>
        [Route("getPDFLink")]
        [HttpPost]
        public HttpResponseMessage getPDFLink(PostDataRequest data)
        {
            try
            {
                LogFile.LogContent(JsonConvert.SerializeObject(new Tuple<string, string>(data.compId, data.PoNumbers)));
                var printer = new PoNumberPDFMerger(data.compId, data.PoNumbers);
                if (printer.Print())
                {
                    byte[] file = printer.getBytes();
                    var response = new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(file) };
                    response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = "PoNumber.pdf" };
                    response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/pdf");
                    LogFile.LogContent(string.Format("Success, Length : {0}", file.Length));
                    return response;
                }
            }
            catch(Exception e)
            {
                LogFile.LogContent(e.StackTrace);
                LogFile.LogContent(e.ToString());
            }

            LogFile.LogContent("Failed");
            return new HttpResponseMessage(HttpStatusCode.InternalServerError);
        }
    }

    public class PostDataRequest
    {
        public string compId { get; set; }
        public string PoNumbers { get; set; }
    }

    /// <summary>
    /// The URL list is never cleared, so each instance serves one Print call, as the controller
    /// uses it.
    /// </summary>
    public class PoNumberPDFMerger
    {
        private string compId;
        private string poNumbers;
        private List<string> lstPdfUrls = new List<string>();
        private byte[] bytes;

        public PoNumberPDFMerger(string compId, string poNumbers)
        {
            this.compId = compId;
            this.poNumbers = poNumbers;
        }

        public byte[] getBytes()
        {
            return bytes;
        }

        /// <summary>
        /// Runs the two steps in order, and getBytes stays null unless both succeed; a remote
        /// answer without Result 1 gives false, while network or parse errors propagate as
        /// exceptions.
        /// </summary>
        public bool Print()
        {

            if (!FindPDFUrls())
            {
                Util.Log("No PDF Url");
                return false;
            }
            if (!MergePDFFiles())
            {
                Util.Log("Merge Failed");
                return false;
            }

            return true;
        }

        private bool MergePDFFiles()
        {
            bool result = false;

            using (var ms = new MemoryStream())
            {
                Document doc = new Document();
                PdfCopy writer = new PdfCopy(doc, ms);
                try
                {
                    LogFile.LogContent("PDF");
                    doc.Open();
                    LogFile.LogContent("document Open");
                    foreach (string pdfUrl in lstPdfUrls)
                    {
                        LogFile.LogContent("reader");
                        // Sets the process-wide protocol to TLS 1.2 only, before each download.
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                        using (PdfReader reader = new PdfReader(new Uri(pdfUrl)))
                        {
                            LogFile.LogContent("AddDocument");
                            // Appends every page of the downloaded PDF, in the order the URLs came
                            // back.
                            writer.AddDocument(reader);
                        }
                        LogFile.LogContent("AddDocument2");
                    }
                    LogFile.LogContent("AddDocument3");
                    result = true;
                }
                catch (Exception e)
                {
                    LogFile.LogContent(string.Join(",", lstPdfUrls));
                    // Rethrown after logging the URLs so the controller returns 500; the finally
                    // block still closes the document.
                    throw e;
                }
                finally
                {
                    if (doc != null)
                        doc.Close();
                }
                // Bytes are read only after Close has finished writing the PDF;
                // MemoryStream.ToArray still works if closing also closed the stream.
                if (result)
                {
                    bytes = ms.ToArray();
                }
            }


            return result;
        }

        private string GetArgument()
        {
            // No trimming or empty-entry removal: "A1,B2" with compId "C" gives
            // {"compId":"C","poNumber":["A1","B2"]}, and a null poNumbers throws.
            var ponumbers = poNumbers.Split(',');
            var arg = new { compId = compId ?? string.Empty, poNumber = ponumbers };
            return JsonConvert.SerializeObject(arg);
        }

        private bool FindPDFUrls()
        {

            try
            {
                using (HttpClient client = getClient())
                {
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("plugin", "EdiPOSocketPlugin");
                    dic.Add("controller", "EdiApiController");
                    dic.Add("action", "getPDFLinks");
                    dic.Add("args", GetArgument());
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                    var response = client.Post("plugin", dic);

                    dynamic myData = JsonConvert.DeserializeObject(response);
                    // Only Result 1 counts as success; every item in Data must carry a PdfUrl, and
                    // an empty Data still returns true.
                    if (myData.Result == 1)
                    {
                        foreach (var value in myData.Data)
                        {
                            lstPdfUrls.Add(value.PdfUrl.ToObject<string>());
                        }
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }


            return false;
        }
        public HttpClient getClient()
        {
            HttpClient httpClient = new HttpClient();
            // The relative path "plugin" resolves against this base, so the setting needs a
            // trailing slash as in .../api/, or its last segment would be replaced.
            httpClient.BaseAddress = new Uri( Settings.Default.ApiPath);
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/x-www-form-urlencoded"));
            return httpClient;
        }
    }


}
