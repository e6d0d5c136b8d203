// Stand-in for the Prisarix account server (login, register, one-time code, password, wallet), a
// sign-in service that is not rebuilt. It listens on 127.0.0.1 and refuses every request with 401
// and a JSON body {"message": ...}, the error shape PrisarixAuth reads. PrisarixAuth is pointed at
// it with the PRISARIX_ACCOUNT_SERVER environment variable.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace AccountServer
{
    public sealed class RefusingAccountServer : IDisposable
    {
        public const string Refusal = "The account server is not available here; every request is refused.";

        private readonly HttpListener _listener = new HttpListener();

        /// <summary>The base address to put in PRISARIX_ACCOUNT_SERVER, e.g. http://127.0.0.1:5000/.</summary>
        public string Address { get; }

        /// <summary>Starts listening on the given port, or on a free one when it is 0.</summary>
        public RefusingAccountServer(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Address = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Address);
            _listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync().ConfigureAwait(false); }
                catch { return; }

                try
                {
                    using (var reader = new StreamReader(ctx.Request.InputStream)) reader.ReadToEnd();
                    var body = Encoding.UTF8.GetBytes("{\"message\":\"" + Refusal + "\"}");
                    ctx.Response.StatusCode = (int)HttpStatusCode.Unauthorized;
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.ContentLength64 = body.Length;
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
                catch { ctx.Response.Abort(); }
            }
        }

        public void Dispose() => _listener.Close();

        private static void Main(string[] args)
        {
            using (var server = new RefusingAccountServer(args.Length > 0 ? int.Parse(args[0]) : 0))
            {
                Console.WriteLine("PRISARIX_ACCOUNT_SERVER=" + server.Address);
                Console.WriteLine("Refusing every request until stopped (Ctrl+C).");
                Thread.Sleep(Timeout.Infinite); // stdin is left alone, so it serves in the background too
            }
        }
    }
}
