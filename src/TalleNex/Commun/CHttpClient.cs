/*
 * Wraps one HttpClient built with its own certificate check, a 15-second timeout and an optional
 * base address. Each request method awaits the matching HttpClient call and returns its result
 * unchanged, exceptions included. Headers set through setAuth, disableCache or
 * AddDefaultRequestHeaders apply to every later request from the same instance. Dispose releases
 * the inner HttpClient, which also disposes the handler it was given.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace TalleNex.Commun
{
    internal class CHttpClient : IDisposable
    {
        HttpClient _httpClient;
        public CHttpClient(string in_baseAddress=null)
        {
            HttpClientHandler handler = new HttpClientHandler();
            // This callback replaces the default server certificate check for every TLS
            // connection, so ServerCertificateCustomValidation alone decides acceptance.
            handler.ServerCertificateCustomValidationCallback = ServerCertificateCustomValidation;
            _httpClient = new HttpClient(handler);
            // When HttpClient times out a request, the call throws a TaskCanceledException.
            _httpClient.Timeout= new TimeSpan(0,0,15);
            if (in_baseAddress != null)
            {
                // Relative request URLs are resolved against this address; the Uri constructor
                // throws if the string is not a valid absolute URI.
                _httpClient.BaseAddress = new Uri(in_baseAddress);
            }
        }
        public void setAuth(string in_scheme, string in_param)
        {
            // Replaces any Authorization header set earlier.
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(in_scheme, in_param);
        }
        public void disableCache()
        {
            _httpClient.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue() {NoCache = true };
        }
        internal void AddDefaultRequestHeaders(string in_scheme, string in_param)
        {
            // Adding a name that is already present appends another value rather than replacing
            // the first.
            _httpClient.DefaultRequestHeaders.Add(in_scheme, in_param);

        }
        public async Task<HttpResponseMessage> GetAsync(string in_url)
        {
            HttpResponseMessage reponse = await _httpClient.GetAsync(in_url);
            return reponse;
        }
        public async Task<HttpResponseMessage> GetAsync(string in_url, HttpCompletionOption in_completionOption)
        {
            // With ResponseHeadersRead the task completes once headers arrive, and the body is
            // read later from the content stream.
            HttpResponseMessage reponse = await _httpClient.GetAsync(in_url, in_completionOption);
            return reponse;
        }
        public async Task<string> GetStringAsync(string in_url)
        {
            // Throws HttpRequestException when the status code is not a success code.
            string reponse = await _httpClient.GetStringAsync(in_url);
            return reponse;
        }
        public async Task<T?> GetFromJsonAsync<T>(string in_url)
        {
            T? reponse;
            // Throws on a non-success status or on JSON that cannot map to T; it gives null when
            // the body is the JSON literal null.
            reponse = await _httpClient.GetFromJsonAsync<T>(in_url);
            return reponse;
        }
        public async Task<HttpResponseMessage> PostAsync(string in_url, HttpContent in_httpContent, CancellationToken in_ct)
        {
            HttpResponseMessage reponse = await _httpClient.PostAsync(in_url, in_httpContent, in_ct);
            return reponse;
        }
        public async Task<HttpResponseMessage> PostAsync(string in_url, HttpContent in_httpContent)
        {
            HttpResponseMessage reponse = await _httpClient.PostAsync(in_url, in_httpContent);
            return reponse;
        }
        public async Task<HttpResponseMessage> PutAsync(string in_url, HttpContent in_httpContent)
        {
            HttpResponseMessage reponse = await _httpClient.PutAsync(in_url, in_httpContent);
            return reponse;
        }
        public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage in_httpRequest)
        {
            HttpResponseMessage reponse = await _httpClient.SendAsync(in_httpRequest);
            return reponse;
        }
        /// <summary>
        /// Accepts a connection only when every test passes: a certificate is present, the chain
        /// builds, no chain status reports an untrusted root, the local time lies within the
        /// validity dates, and the platform reported no SslPolicyErrors. Example: a certificate
        /// whose NotAfter was yesterday is rejected even when its chain builds.
        /// </summary>
        internal bool ServerCertificateCustomValidation(HttpRequestMessage requestMessage, X509Certificate2 certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslErrors)
        {
            if (certificate == null)
            {
                // The server's SSL certificate is not available for inspection.
                // Reject the connection.
                return false;
            }
            // chain.Build evaluates the chain again under the chain's own policy.
            bool chainIsOk = chain.Build(certificate);
            
            if (!chainIsOk)
            {
                // The chain is not valid.
                // Reject the connection.
                return false;
            }
            foreach (var item in chain.ChainStatus)
            {
                if (item.Status == X509ChainStatusFlags.UntrustedRoot)
                {
                    // Self-signed certificate.
                    // Reject the connection.
                    return false;
                }
            }
            // NotBefore and NotAfter are exposed in local time, so they are compared with local
            // DateTime.Now.
            DateTime now = DateTime.Now;
            return ((now <= certificate.NotAfter && now >= certificate.NotBefore)
                    && sslErrors == System.Net.Security.SslPolicyErrors.None);

        }
        public void Dispose()
        {
            _httpClient.Dispose();
        }
    }
}
