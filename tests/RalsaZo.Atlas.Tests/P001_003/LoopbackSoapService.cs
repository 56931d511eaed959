using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RalsaZo.Atlas.Tests.P001_003
{
    /// <summary>
    /// A basic-HTTP SOAP endpoint on this machine for the WCF clients under test: each request's
    /// operation name goes to the answer function, which returns the result's XML text, or null for
    /// a SOAP fault (a CommunicationException on the client side). Mono's basic-HTTP client gives no
    /// usable error for a dropped connection or an empty error answer, so a fault stands in for it.
    /// </summary>
    internal sealed class LoopbackSoapService : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<string, string> _answer;
        public List<string> Operations { get; } = new List<string>();
        public string Address { get; }

        public LoopbackSoapService(Func<string, string> answer)
        {
            _answer = answer;
            Address = $"http://127.0.0.1:{FreePort()}/";
            _listener.Prefixes.Add(Address);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>A port of this machine that nothing listens on.</summary>
        internal static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch { return; }
                using (var reader = new StreamReader(context.Request.InputStream)) reader.ReadToEnd();
                var action = (context.Request.Headers["SOAPAction"] ?? "").Trim('"');
                var operation = action.Substring(action.LastIndexOf('/') + 1);
                lock (Operations) Operations.Add(operation);
                var result = _answer(operation);
                context.Response.StatusCode = result == null ? 500 : 200;
                var body = Encoding.UTF8.GetBytes(
                    "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" +
                    (result == null
                        ? "<s:Fault><faultcode>s:Server</faultcode><faultstring>Service unavailable</faultstring></s:Fault>"
                        : $"<{operation}Response xmlns=\"http://tempuri.org/\"><{operation}Result>{result}</{operation}Result></{operation}Response>") +
                    "</s:Body></s:Envelope>");
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
