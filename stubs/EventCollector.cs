// Stand-in for the metrics backend: it listens on http://127.0.0.1:PORT/, hands each event body
// that it receives to its caller, and answers 200.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace BelreNia.Stubs
{
    public sealed class EventCollector : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Action<string> onEvent;

        public EventCollector(int port, Action<string> onEvent)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            this.onEvent = onEvent;
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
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
                    // The listener was closed.
                    return;
                }
                using (var reader = new StreamReader(context.Request.InputStream, context.Request.ContentEncoding))
                {
                    onEvent(reader.ReadToEnd());
                }
                context.Response.StatusCode = 200;
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        public static void Main(string[] args)
        {
            new EventCollector(int.Parse(args[0]), Console.WriteLine).Start();
            Console.Error.WriteLine("EventCollector listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
