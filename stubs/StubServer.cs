// Stand-in host for the outside services the Integration library calls. One HttpListener on
// 127.0.0.1 serves every stand-in under its own path prefix; it is not any service's real server.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    /// <summary>
    /// A file that came with a multipart post.
    /// </summary>
    public class StubFile
    {
        public string Field;
        public string Name;
        public byte[] Data;
    }

    public class StubServer : IDisposable
    {
        public readonly WhatsAppStub WhatsApp = new WhatsAppStub();
        public readonly ExpressGstStub ExpressGst = new ExpressGstStub();
        public readonly GspStub Gsp = new GspStub();
        public readonly IciciStub Icici = new IciciStub();

        private readonly HttpListener listener = new HttpListener();

        public StubServer(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        /// <summary>
        /// Starts listening and serves requests one at a time on a background thread.
        /// </summary>
        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                int status = 200;
                string body;
                try
                {
                    body = Route(context.Request);
                    if (body == null)
                    {
                        status = 404;
                        body = "{\"error\":\"no such path\"}";
                    }
                }
                catch (Exception ex)
                {
                    // A stand-in throws UnauthorizedAccessException for a request without valid credentials.
                    status = ex is UnauthorizedAccessException ? 401 : 500;
                    body = new JObject { ["error"] = ex.Message }.ToString(Formatting.None);
                    Console.WriteLine("stubs: " + context.Request.Url.AbsolutePath + " failed with " + status + ": " + (status == 401 ? ex.Message : ex.ToString()));
                }
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private string Route(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath;
            if (path.StartsWith(WhatsAppStub.Prefix))
            {
                return WhatsApp.Handle(request);
            }
            if (path.StartsWith(ExpressGstStub.Prefix))
            {
                return ExpressGst.Handle(request);
            }
            if (path.StartsWith(GspStub.Prefix))
            {
                return Gsp.Handle(request);
            }
            if (path.StartsWith(IciciStub.Prefix))
            {
                return Icici.Handle(request);
            }
            return null;
        }

        /// <summary>
        /// Reads a url-encoded or multipart form post; the files of a multipart post go to files.
        /// </summary>
        public static NameValueCollection ReadForm(HttpListenerRequest request, List<StubFile> files)
        {
            HttpContent content = new StreamContent(request.InputStream);
            content.Headers.ContentType = MediaTypeHeaderValue.Parse(request.ContentType);
            if (!content.IsMimeMultipartContent())
            {
                return content.ReadAsFormDataAsync().Result;
            }
            NameValueCollection form = new NameValueCollection();
            foreach (HttpContent part in content.ReadAsMultipartAsync().Result.Contents)
            {
                ContentDispositionHeaderValue disposition = part.Headers.ContentDisposition;
                string name = disposition.Name.Trim('"');
                if (disposition.FileName == null)
                {
                    form.Add(name, part.ReadAsStringAsync().Result);
                }
                else
                {
                    files.Add(new StubFile { Field = name, Name = disposition.FileName.Trim('"'), Data = part.ReadAsByteArrayAsync().Result });
                }
            }
            return form;
        }

        /// <summary>
        /// A data file shipped beside the stand-ins' program.
        /// </summary>
        public static string FromBase(string file)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
        }

        /// <summary>
        /// The request body as UTF-8 text.
        /// </summary>
        public static string ReadBody(HttpListenerRequest request)
        {
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
