using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;
using iTextSharp.text.pdf;
using MiveLor;
using MiveLor.Controllers;
using MiveLor.Properties;
using Portal;
using Xunit;

namespace MiveLor.Tests
{
    public class BradelinAPITests
    {
        private static readonly HttpClient client = StartService();

        // The portal stand-in on a free port, and the service in memory, joined as WebApiConfig joins it in the host.
        private static HttpClient StartService()
        {
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            var prefix = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            PortalServer.Start(prefix, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "po"));
            Settings.Default["ApiPath"] = prefix + "api/";

            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            // Finishes route and service setup before the HttpServer handles its first request.
            config.EnsureInitialized();
            return new HttpClient(new HttpServer(config));
        }

        private static Task<HttpResponseMessage> Post(string json)
        {
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            return client.PostAsync("http://localhost/api/BradelinAPI/getPDFLink", content);
        }

        [Fact]
        public async Task MergesThePdfOfEachPoNumber()
        {
            // Both PO numbers travel in one comma-separated string, and the two-page check below
            // holds when the po folder has a one-page C1/A100.pdf and C1/B200.pdf.
            var response = await Post("{\"compId\":\"C1\",\"PoNumbers\":\"A100,B200\"}");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("application/pdf", response.Content.Headers.ContentType.MediaType);
            Assert.Equal("attachment", response.Content.Headers.ContentDisposition.DispositionType);
            Assert.Equal("PoNumber.pdf", response.Content.Headers.ContentDisposition.FileName);
            Assert.Equal(2, new PdfReader(await response.Content.ReadAsByteArrayAsync()).NumberOfPages);
        }

        [Fact]
        public async Task FailsWhenThereIsNothingToMerge()
        {
            var logPath = LogFile.GetLogPath();
            // Takes the log length before the call, or 0 when there is no log yet, so only text
            // written for this request is searched.
            var logged = File.Exists(logPath) ? File.ReadAllText(logPath).Length : 0;

            Assert.Equal(HttpStatusCode.InternalServerError, (await Post("{\"compId\":\"C1\",\"PoNumbers\":\"Z999\"}")).StatusCode);
            var log = File.ReadAllText(logPath).Substring(logged);
            Assert.Contains("No PDF Url", log);
            Assert.Contains("Failed", log);

            Assert.Equal(HttpStatusCode.InternalServerError, (await Post("{\"compId\":\"C1\"}")).StatusCode);
        }
    }
}
