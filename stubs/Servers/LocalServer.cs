// Stand-in for the maker's servers (the driver server and the data-collection server), which
// can't be had here. It listens on this machine, keeps every request it gets, answers a GET with
// what it was given for that path, and answers anything else with "Ok".
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ZALRELIN.Stubs
{
    public class LocalServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, byte[]> contents = new Dictionary<string, byte[]>();
        private readonly List<ReceivedRequest> received = new List<ReceivedRequest>();
        private readonly string baseUrl;

        /// <summary>
        /// Starts listening on a free port of this machine.
        /// </summary>
        public LocalServer()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            baseUrl = "http://localhost:" + port + "/";
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            Thread worker = new Thread(Listen);
            worker.IsBackground = true;
            worker.Start();
        }

        /// <summary>
        /// The address of a path on this server
        /// </summary>
        public string Url(string path)
        {
            return baseUrl + path;
        }

        /// <summary>
        /// What a GET of the path answers from now on
        /// </summary>
        public void Serve(string path, byte[] content)
        {
            lock (contents)
            {
                contents["/" + path] = content;
            }
        }

        public void Serve(string path, string content)
        {
            Serve(path, Encoding.UTF8.GetBytes(content));
        }

        /// <summary>
        /// The requests received so far, oldest first
        /// </summary>
        public ReceivedRequest[] Received
        {
            get
            {
                lock (received)
                {
                    return received.ToArray();
                }
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                try
                {
                    Answer(listener.GetContext());
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException)
                {
                    // Closed before or while a request was answered (the loop then ends), or the
                    // client went away.
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string body;
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            string path = context.Request.Url.AbsolutePath;
            lock (received)
            {
                received.Add(new ReceivedRequest(context.Request.HttpMethod, path, body));
            }
            byte[] content;
            lock (contents)
            {
                if (!contents.TryGetValue(path, out content))
                {
                    content = context.Request.HttpMethod == "GET" ? null : Encoding.UTF8.GetBytes("Ok");
                }
            }
            context.Response.StatusCode = content == null ? 404 : 200;
            if (content != null)
            {
                context.Response.OutputStream.Write(content, 0, content.Length);
            }
            context.Response.Close();
        }
    }

    /// <summary>
    /// A request the server got: its method, path and body.
    /// </summary>
    public class ReceivedRequest
    {
        public ReceivedRequest(string method, string path, string body)
        {
            Method = method;
            Path = path;
            Body = body;
        }

        public string Method { get; private set; }

        public string Path { get; private set; }

        public string Body { get; private set; }
    }
}
