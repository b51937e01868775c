// Stand-in for the product's web service that XSearch's AppAccess calls, listening on this
// machine (XSearch's ServiceAddress setting points at it). It answers the three paths AppAccess
// asks for: Activate always refuses, as no licence server is here; currentversion answers the
// version given on the command line, else 1.0.0.0; Error/Add appends the report to errors.log
// beside this program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace AppService
{
    static class Program
    {
        /// <summary>
        /// The port of XSearch's default ServiceAddress, http://localhost:8731/.
        /// </summary>
        private const int Port = 8731;

        private static string version = "1.0.0.0";
        private static readonly string errorLog = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "errors.log");

        /// <summary>
        /// AppService.exe [version]: answers one request at a time until the process is closed.
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length > 0)
                version = args[0];
            TcpListener listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            Console.WriteLine("Listening on http://localhost:{0}/, current version {1}", Port, version);
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    try
                    {
                        Serve(client.GetStream());
                    }
                    catch (IOException err)
                    {
                        Console.WriteLine(err.Message);
                    }
                }
            }
        }

        private static void Serve(NetworkStream stream)
        {
            stream.ReadTimeout = 30000;
            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
            string[] requestLine = (reader.ReadLine() ?? string.Empty).Split(' ');
            string line;
            while (!string.IsNullOrEmpty(line = reader.ReadLine()))
            {
            }
            if (requestLine.Length < 2)
                return;

            string target = requestLine[1];
            int queryStart = target.IndexOf('?');
            string path = (queryStart < 0 ? target : target.Substring(0, queryStart)).Trim('/').ToLowerInvariant();
            Dictionary<string, string> query = ParseQuery(queryStart < 0 ? string.Empty : target.Substring(queryStart + 1));
            Console.WriteLine("GET {0}", path);

            switch (path)
            {
                case "validation/activate":
                    Answer(stream, "200 OK", "application/json", "{\"Valid\":false}");
                    break;
                case "validation/currentversion":
                    Answer(stream, "200 OK", "application/json", "\"" + version + "\"");
                    break;
                case "error/add":
                    File.AppendAllText(errorLog, string.Format("{0:u}\r\n{1}\r\n{2}\r\n\r\n", DateTime.Now, Value(query, "message"), Value(query, "stack")));
                    Answer(stream, "200 OK", "text/plain", "OK");
                    break;
                default:
                    Answer(stream, "404 Not Found", "text/plain", "Not found");
                    break;
            }
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split(new[] { '=' }, 2);
                values[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1].Replace('+', ' ')) : string.Empty;
            }
            return values;
        }

        private static string Value(Dictionary<string, string> query, string name)
        {
            string value;
            return query.TryGetValue(name, out value) ? value : string.Empty;
        }

        private static void Answer(NetworkStream stream, string status, string contentType, string body)
        {
            byte[] content = Encoding.UTF8.GetBytes(body);
            byte[] head = Encoding.ASCII.GetBytes(string.Format("HTTP/1.1 {0}\r\nContent-Type: {1}; charset=utf-8\r\nContent-Length: {2}\r\nConnection: close\r\n\r\n", status, contentType, content.Length));
            stream.Write(head, 0, head.Length);
            stream.Write(content, 0, content.Length);
        }
    }
}
