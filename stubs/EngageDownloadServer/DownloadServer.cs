// Stand-in for the Engage download service, the recording server that
// Trace.Integration.Audio.Interfaces.Engage.EngageApi calls over WCF (WSHttpBinding without
// security: SOAP 1.2 + WS-Addressing 1.0, text, buffered). It answers only DownloadVoiceFile: the
// reply carries the bytes of the file in its folder whose name (without extension) is the
// request's UID header; an unknown UID gets Sucess=false. Every other action gets a SOAP fault.
// Start: mono EngageDownloadServer.exe <recordings folder> [http://localhost:8733/DownloadService/]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace EngageDownloadServer
{
    public class DownloadServer : IDisposable
    {
        const string DownloadAction = "http://tempuri.org/IDownloadService/DownloadVoiceFile";
        static readonly XNamespace Soap = "http://www.w3.org/2003/05/soap-envelope";
        static readonly XNamespace Wsa = "http://www.w3.org/2005/08/addressing";
        static readonly XNamespace Tempuri = "http://tempuri.org/";

        readonly HttpListener listener = new HttpListener();
        readonly string recordingsFolder;

        /// <summary>Listens on prefix (e.g. http://localhost:8733/DownloadService/) until disposed.</summary>
        public DownloadServer(string recordingsFolder, string prefix)
        {
            this.recordingsFolder = recordingsFolder;
            listener.Prefixes.Add(prefix.EndsWith("/") ? prefix : prefix + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: EngageDownloadServer.exe <recordings folder> [prefix]");
                Environment.Exit(2);
            }
            var prefix = args.Length > 1 ? args[1] : "http://localhost:8733/DownloadService/";
            using (new DownloadServer(args[0], prefix))
            {
                Console.WriteLine("Serving " + Path.GetFullPath(args[0]) + " on " + prefix);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (HttpListenerException) { return; }
                catch (ObjectDisposedException) { return; }
                try { Answer(context); }
                catch (Exception ex) { Console.Error.WriteLine(ex); context.Response.Abort(); }
            }
        }

        void Answer(HttpListenerContext context)
        {
            XDocument request;
            using (var reader = new StreamReader(context.Request.InputStream))
                request = XDocument.Parse(reader.ReadToEnd());
            var header = request.Root.Element(Soap + "Header");
            var action = (string)header?.Element(Wsa + "Action");
            var messageId = (string)header?.Element(Wsa + "MessageID");

            XElement reply;
            string replyAction;
            if (action != DownloadAction)
            {
                context.Response.StatusCode = 500;
                replyAction = "http://www.w3.org/2005/08/addressing/soap/fault";
                // WCF's own fault for an unknown action also carries the subcode
                // a:ActionNotSupported under s:Sender, which this fault leaves out.
                reply = new XElement(Soap + "Fault",
                    new XElement(Soap + "Code", new XElement(Soap + "Value", "s:Sender")),
                    new XElement(Soap + "Reason", new XElement(Soap + "Text", new XAttribute(XNamespace.Xml + "lang", "en"), "Action not supported: " + action)));
                reply = Envelope(replyAction, messageId, Enumerable.Empty<XElement>(), reply);
            }
            else
            {
                var uid = (string)header.Element(Tempuri + "UID") ?? string.Empty;
                var file = uid.Length == 0 || uid.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 ? null
                    : Directory.GetFiles(recordingsFolder, uid + ".*").FirstOrDefault();
                var bytes = file == null ? new byte[0] : File.ReadAllBytes(file);
                var name = file == null ? string.Empty : Path.GetFileName(file);
                var headers = new[]
                {
                    new XElement(Tempuri + "ErrorCode", file == null ? 1 : 0),
                    new XElement(Tempuri + "ErrorMessage", file == null ? "Recording " + uid + " not found" : string.Empty),
                    new XElement(Tempuri + "FileName", name),
                    new XElement(Tempuri + "FormattedFileName", name),
                    new XElement(Tempuri + "Length", bytes.LongLength),
                    new XElement(Tempuri + "OriginalLocation", (string)header.Element(Tempuri + "Location") ?? "Cache"),
                    new XElement(Tempuri + "Sucess", file != null ? "true" : "false"),
                };
                replyAction = DownloadAction + "Response";
                reply = Envelope(replyAction, messageId, headers,
                    new XElement(Tempuri + "RemoteFileInfo", new XElement(Tempuri + "FileByteStream", Convert.ToBase64String(bytes))));
            }

            var body = Encoding.UTF8.GetBytes(reply.ToString(SaveOptions.DisableFormatting));
            context.Response.ContentType = "application/soap+xml; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        static XElement Envelope(string action, string relatesTo, System.Collections.Generic.IEnumerable<XElement> headers, XElement body)
        {
            var header = new XElement(Soap + "Header",
                new XElement(Wsa + "Action", new XAttribute(Soap + "mustUnderstand", "1"), action));
            if (relatesTo != null)
                header.Add(new XElement(Wsa + "RelatesTo", relatesTo));
            header.Add(headers);
            return new XElement(Soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "s", Soap), new XAttribute(XNamespace.Xmlns + "a", Wsa),
                header, new XElement(Soap + "Body", body));
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
