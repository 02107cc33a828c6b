// Stand-in for the online services the app calls (tile servers, Nominatim, Overpass, GPSies,
// directions, weather, the update file host, the shared-locations service): one HTTP server that
// the device reaches as its HTTP and HTTPS proxy. It answers http requests directly and https
// requests through CONNECT, with a certificate for the asked host signed by its own CA, which the
// device trusts. Each service is a class implementing IService, found by reflection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace OnlineServices
{
    public interface IService
    {
        /// <summary>True when this service answers the request's host and path.</summary>
        bool Handles(Request request);
        Response Handle(Request request);
    }

    public sealed class Request
    {
        public string Method;
        public Uri Url;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body = new byte[0];

        public string Host { get { return Url.Host; } }
        public string Path { get { return Url.AbsolutePath; } }
        public string BodyText { get { return Encoding.UTF8.GetString(Body); } }

        /// <summary>A query parameter, URL-decoded, or null.</summary>
        public string Query(string name)
        {
            foreach (string part in Url.Query.TrimStart('?').Split('&'))
            {
                int eq = part.IndexOf('=');
                string key = WebUtility.UrlDecode(eq < 0 ? part : part.Substring(0, eq));
                if (key == name)
                    return eq < 0 ? "" : WebUtility.UrlDecode(part.Substring(eq + 1));
            }
            return null;
        }
    }

    public sealed class Response
    {
        public int Status = 200;
        public string ContentType = "text/plain";
        public byte[] Body = new byte[0];

        public static Response Text(string text, string contentType = "text/plain; charset=utf-8", int status = 200)
        {
            return new Response { Status = status, ContentType = contentType, Body = Encoding.UTF8.GetBytes(text) };
        }
        public static Response Xml(string xml) { return Text(xml, "text/xml; charset=utf-8"); }
        public static Response Json(string json) { return Text(json, "application/json; charset=utf-8"); }
        public static Response Bytes(byte[] bytes, string contentType) { return new Response { ContentType = contentType, Body = bytes }; }
        public static Response NotFound() { return Text("not found", status: 404); }
    }

    public sealed class Server : IDisposable
    {
        readonly TcpListener _listener;
        readonly List<IService> _services;
        readonly X509Certificate2 _ca;
        readonly Dictionary<string, X509Certificate2> _hostCerts = new Dictionary<string, X509Certificate2>();
        CancellationTokenSource _stop = new CancellationTokenSource();

        /// <summary>The folder of the data files shipped beside the services.</summary>
        public static string DataFolder
        {
            get { return System.IO.Path.Combine(AppContext.BaseDirectory, "OnlineServicesData"); }
        }

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }
        public string ProxyUrl { get { return "http://127.0.0.1:" + Port; } }
        /// <summary>The CA certificate as PEM, for the device's trust store.</summary>
        public string CaPem { get { return _ca.ExportCertificatePem(); } }

        public Server(int port = 0)
        {
            _services = typeof(Server).Assembly.GetTypes()
                .Where(t => typeof(IService).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface)
                .Select(t => (IService)Activator.CreateInstance(t)).ToList();
            using (RSA key = RSA.Create(2048))
            {
                var req = new CertificateRequest("CN=OnlineServices stand-in CA", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                req.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
                _ca = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            }
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(AcceptLoop);
        }

        /// <summary>
        /// Points this process's network at the server: HTTP(S) proxy and the CA to trust. Must run
        /// before the first HttpClient of the process.
        /// </summary>
        public void UseAsProxyForThisProcess(string caFile)
        {
            File.WriteAllText(caFile, CaPem);
            Environment.SetEnvironmentVariable("http_proxy", ProxyUrl);
            Environment.SetEnvironmentVariable("https_proxy", ProxyUrl);
            Environment.SetEnvironmentVariable("no_proxy", "");
            Environment.SetEnvironmentVariable("SSL_CERT_FILE", caFile);
            // OpenSSL reads SSL_CERT_FILE from the native environment, which the managed one does not reach.
            setenv("SSL_CERT_FILE", caFile, 1);
        }

        [System.Runtime.InteropServices.DllImport("libc")]
        static extern int setenv(string name, string value, int overwrite);

        async Task AcceptLoop()
        {
            while (!_stop.IsCancellationRequested)
            {
                TcpClient client;
                try { client = await _listener.AcceptTcpClientAsync(_stop.Token); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(client));
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    Request request = ReadRequest(stream, null);
                    if (request == null) return;
                    if (request.Method == "CONNECT")
                    {
                        string host = request.Url.Host;
                        Write(stream, "HTTP/1.1 200 Connection established\r\n\r\n");
                        var ssl = new SslStream(stream, false);
                        ssl.AuthenticateAsServer(CertFor(host), false, false);
                        stream = ssl;
                        while ((request = ReadRequest(stream, "https://" + host)) != null)
                            if (!Answer(stream, request)) break;
                    }
                    else
                    {
                        while (request != null && Answer(stream, request))
                            request = ReadRequest(stream, null);
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>Writes the answer; false when the connection is to close.</summary>
        bool Answer(Stream stream, Request request)
        {
            Response response;
            try
            {
                IService service = _services.FirstOrDefault(s => s.Handles(request));
                response = service != null ? service.Handle(request) : Response.NotFound();
            }
            catch (Exception ex)
            {
                response = Response.Text(ex.Message, status: 500);
            }
            // Every status other than 200 goes out with the reason phrase Error. A typical HTTP
            // server sends the phrase that belongs to the code instead, such as Not Found for 404
            // or Method Not Allowed for 405.
            Write(stream, "HTTP/1.1 " + response.Status + " " + (response.Status == 200 ? "OK" : "Error") + "\r\n" +
                "Content-Type: " + response.ContentType + "\r\nContent-Length: " + response.Body.Length + "\r\n\r\n");
            stream.Write(response.Body, 0, response.Body.Length);
            stream.Flush();
            string connection;
            // The connection stays open unless the request sends Connection: close, whatever its
            // HTTP version. An HTTP/1.0 server closes by default unless keep-alive is asked for.
            return !(request.Headers.TryGetValue("Connection", out connection) && connection.Equals("close", StringComparison.OrdinalIgnoreCase));
        }

        static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Reads one request; the URL is absolute (proxy form) or relative to baseUrl.</summary>
        static Request ReadRequest(Stream stream, string baseUrl)
        {
            string line = ReadLine(stream);
            if (string.IsNullOrEmpty(line)) return null;
            string[] parts = line.Split(' ');
            var request = new Request { Method = parts[0] };
            string header;
            while (!string.IsNullOrEmpty(header = ReadLine(stream)))
            {
                int colon = header.IndexOf(':');
                if (colon > 0) request.Headers[header.Substring(0, colon).Trim()] = header.Substring(colon + 1).Trim();
            }
            if (request.Method == "CONNECT")
                request.Url = new Uri("https://" + parts[1]);
            else
                request.Url = baseUrl == null ? new Uri(parts[1]) : new Uri(new Uri(baseUrl), parts[1]);
            string length;
            // A body is read only by Content-Length. A request sent with Transfer-Encoding:
            // chunked gets no body here, and its chunk data stays on the stream, whereas an
            // HTTP/1.1 server decodes the chunks.
            if (request.Headers.TryGetValue("Content-Length", out length) && int.Parse(length) > 0)
            {
                request.Body = new byte[int.Parse(length)];
                int read = 0;
                while (read < request.Body.Length)
                {
                    int n = stream.Read(request.Body, read, request.Body.Length - read);
                    if (n <= 0) break;
                    read += n;
                }
            }
            return request;
        }

        static string ReadLine(Stream stream)
        {
            var bytes = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
                if (b != '\r') bytes.Add((byte)b);
            if (b < 0 && bytes.Count == 0) return null;
            return Encoding.ASCII.GetString(bytes.ToArray());
        }

        X509Certificate2 CertFor(string host)
        {
            lock (_hostCerts)
            {
                X509Certificate2 cert;
                if (_hostCerts.TryGetValue(host, out cert)) return cert;
                using (RSA key = RSA.Create(2048))
                {
                    var req = new CertificateRequest("CN=" + host, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    var san = new SubjectAlternativeNameBuilder();
                    san.AddDnsName(host);
                    req.CertificateExtensions.Add(san.Build());
                    req.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
                    byte[] serial = new byte[8];
                    RandomNumberGenerator.Fill(serial);
                    using (X509Certificate2 signed = req.Create(_ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddMonths(6), serial))
                        cert = X509CertificateLoader.LoadPkcs12(signed.CopyWithPrivateKey(key).Export(X509ContentType.Pkcs12), null);
                }
                _hostCerts[host] = cert;
                return cert;
            }
        }

        public void Dispose()
        {
            _stop.Cancel();
            _listener.Stop();
        }
    }
}
