/*
 * Blocking wrappers over Task and HttpClient used by the merger's remote calls. Each Run waits on
 * a task and returns its result, so a failure surfaces as an AggregateException wrapping the
 * original error. The HTTP helpers call EnsureSuccessStatusCode before reading the body, so any
 * non-2xx reply throws instead of returning text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Net.Http;


using System.IO;
using System.Threading.Tasks;

namespace MiveLor.Controllers
{
    public static class UtilExtension
    {

        public static int Run(this Task<int> task)
        {
            task.Wait();
            return task.Result;
        }
        public static Stream Run(this Task<Stream> task)
        {
            task.Wait();
            return task.Result;
        }
        public static string Run(this Task<string> task)
        {
            task.Wait();
            return task.Result;
        }

        /// <summary>
        /// Copies from the stream's current position to its end; the input stream is not disposed
        /// here.
        /// </summary>
        public static byte[] ReadAll(this Stream input)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }

        public static Stream GetStream(this HttpClient client, string uri)
        {
            var response = client.GetAsync(uri).Run();
            response.EnsureSuccessStatusCode();
            return response.Content.ReadAsStreamAsync().Run();
        }

        public static Stream PostAsStream(this HttpClient client, string uri, HttpContent content)
        {
            var response = client.PostAsync(uri, content).Run();
            response.EnsureSuccessStatusCode();
            return response.Content.ReadAsStreamAsync().Run();
        }



        public static HttpResponseMessage Run(this Task<HttpResponseMessage> task)
        {
            task.Wait();
            return task.Result;
        }
        public static void Run(this Task task)
        {
            task.Wait();
        }


        public static string Get(this HttpClient client, string uri)
        {
            var response = client.GetAsync(uri).Run();
            response.EnsureSuccessStatusCode();
            return response.Content.ReadAsStringAsync().Run();
        }


        /// <summary>
        /// Sends the multipart body with POST, the same request as the multipart Post below.
        /// </summary>
        public static string Get(this HttpClient client, string uri, MultipartFormDataContent content)
        {
            var response = client.PostAsync(uri, content).Run();
            response.EnsureSuccessStatusCode();
            return response.Content.ReadAsStringAsync().Run();

        }


        public static string Post(this HttpClient client, string uri, MultipartFormDataContent content)
        {
            var response = client.PostAsync(uri, content).Run();
            response.EnsureSuccessStatusCode();
            return response.Content.ReadAsStringAsync().Run();
        }

        /// <summary>
        /// Form-url-encodes the pairs, as in plugin=EdiPOSocketPlugin&amp;action=getPDFLinks, and,
        /// unlike the other helpers, disposes the response after reading its body.
        /// </summary>
        public static string Post(this HttpClient client, string uri, Dictionary<string, string> dic)
        {
            FormUrlEncodedContent content = new FormUrlEncodedContent(dic);
            using (var response = client.PostAsync(uri, content).Run())
            {
                response.EnsureSuccessStatusCode();
                return response.Content.ReadAsStringAsync().Run();
            }
        }

    }


    /// <summary>
    /// Writes into the same daily file as LogFile.LogContent, so its failures are swallowed too.
    /// </summary>
    public static class Util
    {
        public static void Log(string data)
        {
            LogFile.LogContent(data);
        }
    }
}
