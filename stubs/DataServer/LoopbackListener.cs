// The loopback HTTP listener both server stand-ins run on (DataServer and AccountServer, which
// compiles this file too): it listens on 127.0.0.1 and hands each request to the stand-in's answer.
using System.Net;
using System.Net.Sockets;

namespace Stubs
{
    internal sealed class LoopbackListener : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Action<HttpListenerContext> _answer;

        /// <summary>The base address the stand-in is reached at, e.g. http://127.0.0.1:5000/.</summary>
        public string Address { get; }

        /// <summary>Starts listening on the given port, or on a free one when it is 0.</summary>
        public LoopbackListener(int port, Action<HttpListenerContext> answer)
        {
            _answer = answer;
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
                var _ = Task.Run(() => _answer(ctx));
            }
        }

        public void Dispose() => _listener.Close();
    }
}
