/*
 * Builds a client for a private-room HTTP API and wraps its calls. The factory fills in any
 * dependency left null (cancellation source, HTTP client, token client, authenticated client). It
 * then hands the authenticated client to the service, with "/privateRooms" appended to the base
 * URL. The service serializes small request objects with JsonUtility, posts to or gets from the
 * rooms/secure path, and turns each response body into a PrivateRoom.
 */
using System.Threading;
using System.Threading.Tasks;
using Fidelity.Authentication;
using UnityEngine;

namespace Meldator.PrivateRooms
{
    public class PrivateRoomServiceFactory
    {
        /// <summary>
        /// Callers may assign prebuilt dependencies to these public fields. Any field left null is
        /// created on the first CreatePrivateRoomService call and reused by every later call.
        /// </summary>
        public CancellationTokenSource cancellationTokenSource;
        public HttpClient httpClient;
        public HttpAuthenticationClient httpAuthenticationClient;
        public AuthenticatedHttpClient authenticatedHttpClient;

        public PrivateRoomService CreatePrivateRoomService(string baseUrl)
        {
            MakeSureDependenciesAreInitialized(baseUrl);
            
            return new PrivateRoomService(authenticatedHttpClient, baseUrl + "/privateRooms");
        }

        /// <summary>
        /// The order matters because each client is built from an earlier one. The HTTP client
        /// takes the cancellation source, and the authenticated client wraps the token client.
        /// Because these fields are cached, the token endpoint keeps the baseUrl from the first
        /// call even if later calls pass a different one.
        /// </summary>
        private void MakeSureDependenciesAreInitialized(string baseUrl)
        {
            if (cancellationTokenSource == null)
            {
                cancellationTokenSource = new CancellationTokenSource();
            }
            
            if (httpClient == null)
            {
                httpClient = new HttpClient(Debug.unityLogger, cancellationTokenSource);
            }

            if (httpAuthenticationClient == null)
            {
                httpAuthenticationClient = new HttpAuthenticationClient(httpClient, baseUrl + "/authTokens");
            }

            if (authenticatedHttpClient == null)
            {
                authenticatedHttpClient = new AuthenticatedHttpClient(httpClient, new AuthenticationService(httpAuthenticationClient, new AuthenticationService.PlatformCredentialsProvider()));
            }
        }
    }

    
    public interface IPrivateRoomService
    {
        Task<PrivateRoom> CreateRoom(int floorId);
        Task<PrivateRoom> CreateRoom(int floorId, string customId);
        Task<PrivateRoom> GetPrivateRoom(string accessCode);
    }
    
    public class PrivateRoomService : IPrivateRoomService
    {
        private readonly IHttpClient httpClient;
        private readonly string baseUrl;

        public PrivateRoomService(IHttpClient httpClient, string baseUrl)
        {
            this.httpClient = httpClient;
            this.baseUrl = baseUrl;
        }

        public async Task<PrivateRoom> CreateRoom(int floorId)
        {
            // The request field is a string, so a floorId of 42 is serialized as {"floorId":"42"}.
            var requestData = JsonUtility.ToJson(new CreateRoomFromFloorIdRequest(floorId.ToString()));
            
            var response = await httpClient.DoPost($"{baseUrl}/rooms/secure", requestData);

            return ParsePrivateRoom(response);
        }
        
        public async Task<PrivateRoom> CreateRoom(int floorId, string customId)
        {
            var requestData = JsonUtility.ToJson(new CreateRoomFromFloorIdAndCustomIdRequest(floorId.ToString(), customId));
            
            // This overload posts to the same endpoint as the one above; the body differs only by
            // the extra customId key.
            var response = await httpClient.DoPost($"{baseUrl}/rooms/secure", requestData);

            return ParsePrivateRoom(response);
        }

        public async Task<PrivateRoom> GetPrivateRoom(string accessCode)
        {
            // The access code is inserted into the path unchanged, so any characters in it reach
            // the URL unescaped.
            var response = await httpClient.DoGet($"{baseUrl}/rooms/secure/{accessCode}");
            
            Debug.Log($"RESPONSE WAS {response}");

            return ParsePrivateRoom(response);
        }

        /// <summary>
        /// JsonUtility matches JSON keys to public field names. Fields missing from the response
        /// keep their default null value.
        /// </summary>
        private static PrivateRoom ParsePrivateRoom(string response)
        {
            return JsonUtility.FromJson<PrivateRoom>(response);
        }

        /// <summary>
        /// The public field name becomes the JSON key in the request body.
        /// </summary>
        private class CreateRoomFromFloorIdRequest
        {
            public string floorId;

            public CreateRoomFromFloorIdRequest(string floorId)
            {
                this.floorId = floorId;
            }
        }

        private class CreateRoomFromFloorIdAndCustomIdRequest
        {
            public string floorId;
            public string customId;

            public CreateRoomFromFloorIdAndCustomIdRequest(string floorId, string customId)
            {
                this.floorId = floorId;
                this.customId = customId;
            }
        }
    }

    /// <summary>
    /// These field names must match the keys in the service's JSON response for parsing to fill
    /// them.
    /// </summary>
    public class PrivateRoom
    {
        public string floorId;
        public string photonRoomId;
        public string accessCode;
        public string customId;

        public PrivateRoom(string floorId, string photonRoomId, string accessCode, string customId)
        {
            this.floorId = floorId;
            this.photonRoomId = photonRoomId;
            this.accessCode = accessCode;
            this.customId = customId;
        }
    }
}
