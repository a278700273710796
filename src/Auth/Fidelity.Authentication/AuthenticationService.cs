/*
 * Sends JSON HTTP requests that carry a bearer token fetched once per AuthenticationService.
 * AuthenticatedHttpClient asks AuthenticationService for the token before each GET or POST. On
 * first use, the service posts the device's user id through HttpAuthenticationClient and caches
 * the response body as the token. Every request goes through HttpClient.Send, which logs method,
 * URL and status, then throws on a non-success status before reading the body. The
 * CancellationTokenSource given at construction cancels every send that uses it.
 */
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Fidelity.Authentication
{
    public interface IHttpClient
    {
        Task<string> DoGet(string url);
        Task<string> DoPost(string url, string data);
    }

    /// <summary>
    /// Derives from the framework client so Send can call its SendAsync; inside this namespace the
    /// name HttpClient means this class.
    /// </summary>
    public class HttpClient : System.Net.Http.HttpClient
    {
        private readonly ILogger logger;
        private readonly CancellationTokenSource cancellationTokenSource;

        public HttpClient(ILogger logger, CancellationTokenSource cancellationTokenSource)
        {
            this.logger = logger;
            this.cancellationTokenSource = cancellationTokenSource;
        }

        public async Task<string> Send(HttpMethod method, string url, string data, string authToken)
        {
            var request = new HttpRequestMessage(method, url);

            if (data != null)
            {
                request.Content = new StringContent(data, Encoding.UTF8, "application/json");
            }

            if (authToken != null)
            {
                request.Headers.Add("Authorization", "Bearer " + authToken);
            }

            // Cancelling the shared token source aborts this send, and the await then throws.
            var response = await SendAsync(request, cancellationTokenSource.Token);

            // Logged before the status check, so failures are logged too: a 404 logs "GET url 404"
            // and then EnsureSuccessStatusCode throws HttpRequestException.
            logger.Log($"{method} {url} {(int)response.StatusCode}");
            response.EnsureSuccessStatusCode();

            // The body is returned unparsed; for the token endpoint this raw string is the token
            // itself.
            return await response.Content.ReadAsStringAsync();
        }
    }

    public class HttpAuthenticationClient
    {
        private readonly HttpClient httpClient;
        private readonly string url;

        public HttpAuthenticationClient(HttpClient httpClient, string url)
        {
            this.httpClient = httpClient;
            this.url = url;
        }

        public Task<string> GetAuthToken(string userId)
        {
            // Posts {"userId": ...} with no bearer token, because this is the call that obtains
            // one.
            return httpClient.Send(HttpMethod.Post, url, JsonUtility.ToJson(new AuthTokenRequest(userId)), null);
        }

        private class AuthTokenRequest
        {
            public string userId;

            public AuthTokenRequest(string userId)
            {
                this.userId = userId;
            }
        }
    }

    public class AuthenticationService
    {
        private readonly HttpAuthenticationClient httpAuthenticationClient;
        private readonly PlatformCredentialsProvider platformCredentialsProvider;
        /// <summary>
        /// Stays null until a token request succeeds; a failed request leaves it null, so the next
        /// call tries again.
        /// </summary>
        private string authToken;

        public AuthenticationService(HttpAuthenticationClient httpAuthenticationClient, PlatformCredentialsProvider platformCredentialsProvider)
        {
            this.httpAuthenticationClient = httpAuthenticationClient;
            this.platformCredentialsProvider = platformCredentialsProvider;
        }

        public async Task<string> GetAuthToken()
        {
            if (authToken == null)
            {
                authToken = await httpAuthenticationClient.GetAuthToken(platformCredentialsProvider.GetUserId());
            }

            return authToken;
        }

        public class PlatformCredentialsProvider
        {
            public string GetUserId()
            {
                // The user id is the device identifier, so one device always asks for a token
                // under the same id.
                return SystemInfo.deviceUniqueIdentifier;
            }
        }
    }

    public class AuthenticatedHttpClient : IHttpClient
    {
        private readonly HttpClient httpClient;
        private readonly AuthenticationService authenticationService;

        public AuthenticatedHttpClient(HttpClient httpClient, AuthenticationService authenticationService)
        {
            this.httpClient = httpClient;
            this.authenticationService = authenticationService;
        }

        public async Task<string> DoGet(string url)
        {
            // The token is awaited before the send starts, so the first request also waits for the
            // token round trip.
            return await httpClient.Send(HttpMethod.Get, url, null, await authenticationService.GetAuthToken());
        }

        public async Task<string> DoPost(string url, string data)
        {
            return await httpClient.Send(HttpMethod.Post, url, data, await authenticationService.GetAuthToken());
        }
    }
}
