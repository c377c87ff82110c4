using libmpv.Extensions;
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace libmpv.HttpWeb
{
    /// <summary>
    /// Custom WebClient
    /// </summary>
    public class HttpWebClient : WebClient
    {
        /// <summary>
        /// CTOR
        /// </summary>
        public HttpWebClient() : this(new CookieContainer())
        {
        }

        /// <summary>
        /// Low-level constructor used if your providing your own cookies.
        /// This constructor is used internally
        /// </summary>
        /// <param name="cookie">Client Cookies</param>
        public HttpWebClient(CookieContainer cookie)
        {
            _cookie = cookie;
        }

        /// <summary>
        /// Milliseconds, so the default is 10 seconds.
        /// </summary>
        private int _timeout = 10000;
        private string _userAgent;
        private string _referer;
        private string _accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
        private bool _ignoreCertificate = false;
        private bool _preAuthenticate = false;
        private bool _automaticDecompression = false;
        private bool _keepAlive = true;
        private bool _allowAutoRedirect = false;
        private CookieContainer _cookie;

        /// <summary>
        /// Connection Timeout
        /// </summary>
        public int Timeout
        {
            get => _timeout;
            // Zero or negative values reset to the 10000 ms default instead of meaning no timeout.
            set => _timeout = value <= 0 ? 10000 : value;
        }

        /// <summary>
        /// User-Agent, such as Mozilla/5.0 (Windows; U; Windows NT 5.0; it; rv:1.7.5) Gecko/20041107 Firefox/1.0
        /// </summary>
        public string UserAgent
        {
            get => _userAgent;
            set => _userAgent = value;
        }

        /// <summary>
        /// HTTP Referer or refering URL
        /// </summary>
        public string Referer
        {
            get => _referer;
            set => _referer = value;
        }

        /// <summary>
        /// HTTP Accept. It contains default setting compatible with almost every browser
        /// </summary>
        public string Accept
        {
            get => _accept;
            set => _accept = value;
        }

        /// <summary>
        /// Ignore SSL errors during HTTPS request
        /// </summary>
        public bool IgnoreCertificate
        {
            get => _ignoreCertificate;
            set => _ignoreCertificate = value;
        }

        /// <summary>
        /// Send HTTP authentication without being prompted
        /// </summary>
        public bool PreAuthenticate
        {
            get => _preAuthenticate;
            set => _preAuthenticate = value;
        }

        /// <summary>
        /// Decompresses the server's stream with the GZip and Deflate encodings. Default is false
        /// </summary> 
        public bool AutomaticDecompression
        {
            get => _automaticDecompression;
            set => _automaticDecompression = value;
        }

        /// <summary>
        /// Keep the connection alive. Default is true
        /// </summary>
        public bool KeepAlive
        {
            get => _keepAlive;
            set => _keepAlive = value;
        }

        /// <summary>
        /// Get and Set Follow Redirects
        /// </summary>
        public bool AllowAutoRedirect
        {
            get => _allowAutoRedirect;
            set => _allowAutoRedirect = value;
        }

        /// <summary>
        /// Cookie container
        /// </summary>
        public CookieContainer Cookies
        {
            get => _cookie;
            set => _cookie = value;
        }

        /// <summary>
        /// Key value header
        /// </summary>
        /// <param name="header"></param>
        /// <param name="value"></param>
        public void AddHeader(HttpRequestHeader header, string value)
        {
            Headers[header] = value;
        }

        /// <summary>
        /// Key value header
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void AddHeader(string name, string value)
        {
            // Unlike the indexer overload, Add appends to an existing header of the same name
            // instead of replacing it.
            Headers.Add(name, value);
        }
        /// <summary>
        /// Add cookie to Cookies
        /// </summary>
        /// <param name="cookie"></param>
        public void AddCookie(Cookie cookie)
        {
            // CookieContainer.Add throws if the cookie has no domain.
            _cookie.Add(cookie);
        }

        /// <summary>
        /// Clear Cookies
        /// </summary>
        public void ClearCookies()
        {
            // Replaces the container, so anyone still holding the old instance from Cookies keeps
            // the old cookies.
            _cookie = new CookieContainer();
        }

        /// <summary>
        /// Configure and return web IO object to use.
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        protected override WebRequest GetWebRequest(Uri address)
        {
            // The cast requires an http or https address; other schemes return a different
            // WebRequest type and the cast throws.
            var webRequest = (HttpWebRequest)base.GetWebRequest(address);

            webRequest.Timeout = Timeout;
            // Stream reads and writes get twice the connect timeout, for example 10000 gives 20000
            // ms.
            webRequest.ReadWriteTimeout = Timeout * 2;
            webRequest.UserAgent = UserAgent;
            webRequest.KeepAlive = KeepAlive;
            // A null proxy connects directly and ignores the system proxy settings.
            webRequest.Proxy = null;

            webRequest.AllowAutoRedirect = AllowAutoRedirect;

            if (Referer.Any())
            {
                webRequest.Referer = Referer;
            }

            if (Accept.Any())
            {
                webRequest.Accept = Accept;
            }

            if (AutomaticDecompression)
            {
                webRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            }

            if (PreAuthenticate)
            {
                webRequest.PreAuthenticate = PreAuthenticate;
            }

            // The container is shared by every request, so response cookies build up across calls
            // until ClearCookies.
            webRequest.CookieContainer = Cookies;
            // These ServicePointManager settings are process-wide and are reapplied on each
            // request; TLS 1.2 becomes the only enabled protocol for the whole process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // The connection limit only affects service points created after this is set.
            ServicePointManager.DefaultConnectionLimit = 128;
            // Request bodies are sent at once instead of waiting for a 100 Continue reply.
            ServicePointManager.Expect100Continue = false;

            // For SSL/TLS connections, limited to this request only
            if (IgnoreCertificate)
            {
                // This callback accepts every certificate whatever the policy errors are.
                webRequest.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => true;
            }

            return webRequest;
        }
    }
}
