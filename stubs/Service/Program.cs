// Stand-in for the VERTEX web service, for running the add-in on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace VertexService
{
    /// <summary>
    /// Serves the add-in's two polling paths from a folder of *.json files. For each request id
    /// (the full query string) the first answer is the item count, each later one the next item,
    /// and after the last item an empty 200. Any other path gets a small HTML page.
    /// Usage: mono VertexService.exe itemsFolder [port]   (port defaults to 8765)
    /// </summary>
    internal static class Program
    {
        private static readonly string[] ReturnPaths = { "/searchreturn/", "/batchgeneratereturn/" };

        private static int Main(string[] args)
        {
            if (args.Length < 1 || !Directory.Exists(args[0]))
            {
                Console.Error.WriteLine("usage: mono VertexService.exe <itemsFolder> [port]");
                return 1;
            }
            int port = 8765;
            if (args.Length > 1 && !int.TryParse(args[1], out port))
            {
                Console.Error.WriteLine("port must be a number: " + args[1]);
                return 1;
            }

            string[] files = Directory.GetFiles(args[0], "*.json");
            Array.Sort(files, StringComparer.Ordinal);
            List<string> items = files.Select(File.ReadAllText).ToList();

            // Number of answers already given per request id.
            var answered = new Dictionary<string, int>();

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("VertexService: {0} item(s) from {1}, listening on http://127.0.0.1:{2}/",
                items.Count, args[0], port);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                HttpListenerRequest request = context.Request;
                string requestId = request.Url.Query;
                string body;
                string contentType;
                string note;

                if (ReturnPaths.Contains(request.Url.AbsolutePath, StringComparer.OrdinalIgnoreCase))
                {
                    answered.TryGetValue(requestId, out int step);
                    answered[requestId] = step + 1;
                    if (step == 0)
                    {
                        body = items.Count.ToString();
                        contentType = "text/plain";
                        note = "count " + body;
                    }
                    else if (step <= items.Count)
                    {
                        body = items[step - 1];
                        contentType = "application/json";
                        note = "item " + step + " (" + Path.GetFileName(files[step - 1]) + ")";
                    }
                    else
                    {
                        body = string.Empty;
                        contentType = "text/plain";
                        note = "empty (all items sent)";
                    }
                }
                else
                {
                    string id = request.QueryString["RequestID"] ?? request.QueryString["id"] ?? requestId;
                    body = "<html><body><h1>VERTEX stand-in</h1><p>Opened for request id: "
                        + WebUtility.HtmlEncode(id) + "</p></body></html>";
                    contentType = "text/html";
                    note = "html page for " + id;
                }

                byte[] bytes = new UTF8Encoding(false).GetBytes(body);
                context.Response.StatusCode = 200;
                context.Response.ContentType = contentType + "; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
                Console.WriteLine("{0} {1} -> {2}", request.HttpMethod, request.Url, note);
            }
        }
    }
}
