// Stand-in for the portal API, which cannot be had here. It answers the one call that PoNumberPDFMerger makes,
// POST {ApiPath}plugin with plugin=EdiPOSocketPlugin, controller=EdiApiController, action=getPDFLinks and
// args={"compId":"…","poNumber":[…]}, with a link for each PO number whose PDF its folder holds as
// <compId>/<PO number>.pdf, and serves those files at the links it gives.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Portal
{
    public static class PortalServer
    {
        public static void Main(string[] args)
        {
            var folder = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "po");
            var prefix = "http://127.0.0.1:5081/";
            Start(prefix, folder);
            Console.WriteLine("Portal stand-in on " + prefix + "api/, PDFs from " + folder);
            Thread.Sleep(Timeout.Infinite);
        }

        public static void Start(string prefix, string folder)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    Answer(context, prefix, folder);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        private static void Answer(HttpListenerContext context, string prefix, string folder)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath;
            if (request.HttpMethod == "POST" && path == "/api/plugin")
            {
                var form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
                if (form["plugin"] == "EdiPOSocketPlugin" && form["controller"] == "EdiApiController" && form["action"] == "getPDFLinks")
                {
                    var args = JObject.Parse(form["args"]);
                    var compId = (string)args["compId"];
                    var links = args["poNumber"].Select(po => (string)po)
                        .Where(po => File.Exists(Path.Combine(folder, compId, po + ".pdf")))
                        .Select(po => new { PdfUrl = prefix + "po/" + Uri.EscapeDataString(compId) + "/" + Uri.EscapeDataString(po) + ".pdf" })
                        .ToList();
                    object answer = links.Count > 0 ? (object)new { Result = 1, Data = links } : new { Result = 0 };
                    Send(context, "application/json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer)));
                    return;
                }
            }
            else if (request.HttpMethod == "GET" && path.StartsWith("/po/"))
            {
                var file = Path.Combine(folder, Uri.UnescapeDataString(path.Substring("/po/".Length)));
                if (File.Exists(file))
                {
                    Send(context, "application/pdf", File.ReadAllBytes(file));
                    return;
                }
            }
            context.Response.StatusCode = 404;
        }

        private static void Send(HttpListenerContext context, string contentType, byte[] body)
        {
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
