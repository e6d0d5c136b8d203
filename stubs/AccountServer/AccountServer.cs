// Stand-in for the Prisarix account server (login, register, one-time code, password, wallet), a
// sign-in service that is not rebuilt. It listens on 127.0.0.1 and refuses every request with 401
// and a JSON body {"message": ...}, the error shape PrisarixAuth reads. PrisarixAuth is pointed at
// it with the PRISARIX_ACCOUNT_SERVER environment variable.
using System.Net;
using System.Text;

namespace AccountServer
{
    public sealed class RefusingAccountServer : IDisposable
    {
        public const string Refusal = "The account server is not available here; every request is refused.";

        private readonly Stubs.LoopbackListener _listener;

        /// <summary>The base address to put in PRISARIX_ACCOUNT_SERVER, e.g. http://127.0.0.1:5000/.</summary>
        public string Address => _listener.Address;

        /// <summary>Starts listening on the given port, or on a free one when it is 0.</summary>
        public RefusingAccountServer(int port = 0) => _listener = new Stubs.LoopbackListener(port, Refuse);

        private static void Refuse(HttpListenerContext ctx)
        {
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

        public void Dispose() => _listener.Dispose();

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
