// Stand-in services' common part: an HTTP listener on 127.0.0.1 that hands each request to the service.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Silver.Stubs.Services
{
    public abstract class HttpStandIn : IDisposable
    {
        private HttpListener listener;

        public int Port { get; private set; }

        public string BaseAddress { get; private set; }

        /// <summary>
        /// Listens on http://127.0.0.1:port/; port 0 takes a free one.
        /// </summary>
        public void Start(int port)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            BaseAddress = "http://127.0.0.1:" + port + "/";
            listener = new HttpListener();
            listener.Prefixes.Add(BaseAddress);
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            if (listener != null)
            {
                listener.Close();
            }
        }

        protected abstract void Handle(HttpListenerContext context);

        private void Listen()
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
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }
    }
}
