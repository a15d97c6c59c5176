/*
 * HTTP client for the game server, built on UnityWebRequest. Get and Post go through runInternal,
 * which adds the auth, request number, cohort, platform, client version and device headers.
 * runInternal runs the request on the WebRequestRunner singleton and disposes it afterwards. Each
 * resolved response then updates the request number and syncs the player clock. The WithAuthRetry
 * variants log in first when no token is held. On a 401 they clear the token, renew it once and
 * repeat the request once.
 */
using Newtonsoft.Json;
using DalleNia.Shared;
using DalleNia.State;
using System;
using System.Collections.Generic;
using System.Net;
using UnityCommon;
using Singleton = UnityCommon.Singleton;

using RSG;
using UnityEngine.Networking;
using RentaLia.Server.Commands.Shared;
using RentaLia.Client.Commands;
using Newtonsoft.Json.Linq;
using System.Text;
using RentaLia.Client;
using static AuthClientPlugin;
using RentaLia.Client.Auth2;
using RentaLia.Client.Auth2.Mobile;

namespace RentaLia.Client
{
    public class GameServer
    {
        /// <summary>
        /// Sent as the RequestNumber header on each request, starting at 0. It is replaced by the
        /// server's NextRequestNumber after a successful response.
        /// </summary>
        public ulong requestNumber { get; set; }
        public string clientVersion { get; private set; }
        /// <summary>
        /// Base address; each endpoint is appended by plain string concatenation.
        /// </summary>
        private string url;
        /// <summary>
        /// Sent as the CohortID header; it stays 0 until SetCohortID is called.
        /// </summary>
        private ulong cohortID;
        /// <summary>
        /// Full Authorization header value, including the Bearer prefix. Null or empty means no
        /// token, which makes the WithAuthRetry methods log in before sending.
        /// </summary>
        private string authorizationToken;

        public GameServer(string url, string clientVersion)
        {
            this.url = url;
            this.clientVersion = clientVersion;
        }

        public void SetCohortID(ulong cohortID)
        {
            this.cohortID = cohortID;
        }

        public bool HasAuthToken()
        {
            return !string.IsNullOrEmpty(authorizationToken);
        }

        public IPromise<Auth.AuthResult> RenewAuthToken(bool silent = true)
        {
            // silent picks the silent login over the interactive one. The promise rejects with
            // AuthException when the login reports an error, so callbacks chained with Then,
            // including the retries below, do not run.
            return (silent ? Auth.SilentLogin() : Auth.Login()).Then(authDetails =>
            {
                authorizationToken = "Bearer " + authDetails.loginData.token;

                if (authDetails.errorCode != AuthClientError.AC_ERROR_NONE)
                {
                    throw new AuthException(authDetails.errorMessage, authDetails.errorCode); 
                }
                return authDetails;
            });
        }

        public IPromise<UnityWebResponse> GetWithAuthRetry(string endpoint, IEnumerable<KeyValuePair<string, string>> customHeaders = null)
        {
            IPromise<UnityWebResponse> retVal;

            // we want to do the renewal only if request has happened after the renewal.
            // if a request comes as soon as the app opens, the token might not be initialized, but we want to do the request anyway.
            // so we do renewal on failure if token is not null.
            if (!HasAuthToken())
            {
                // With no token yet, log in first and then send. A failed login rejects the
                // returned promise without sending any request.
                retVal = RenewAuthToken().Then(details =>
                {
                    return Get(endpoint, new byte[0], customHeaders);
                });
            }
            else
            {
                retVal = Get(endpoint, string.Empty, customHeaders);
            }

            // Example: a request with an expired token returns 401. The token is cleared, a silent
            // login runs and the request is sent once more. Whatever that second attempt returns,
            // including another 401, is passed on.
            return retVal.Then(response =>
            {
                if (response.responseCode == 401)
                {
                    // Because the token is cleared first, a failed renewal leaves HasAuthToken
                    // false, so the next call logs in before sending.
                    authorizationToken = null;
                    // retry the call if the token was not updated...
                    return RenewAuthToken().Then(details => Get(endpoint, string.Empty, customHeaders));
                }
                else
                {
                    return Promise<UnityWebResponse>.Resolved(response);
                }
            });
        }

        public IPromise<UnityWebResponse> PostWithAuthRetry(string endpoint, string data = "", IEnumerable<KeyValuePair<string, string>> customHeaders = null)
        {
            // Encodes the body as UTF-8. An empty string yields no body, because runInternal
            // attaches an upload handler only for non-empty data.
            return PostWithAuthRetry(endpoint, System.Text.Encoding.UTF8.GetBytes(data), customHeaders);
        }

        public IPromise<UnityWebResponse> PostWithAuthRetry(string endpoint, byte[] data, IEnumerable<KeyValuePair<string, string>> customHeaders = null)
        {
            // Same flow as GetWithAuthRetry, sending data as the body on every attempt, including
            // the retry after a 401.
            IPromise<UnityWebResponse> retVal;

            if (!HasAuthToken())
            {
                retVal = RenewAuthToken().Then(details =>
                {
                    return Post(endpoint, data, customHeaders);
                });
            }
            else
            {
                retVal = Post(endpoint, data, customHeaders);
            }

            return retVal.Then(response =>
            {
                if (response.responseCode == 401)
                {
                    authorizationToken = null;
                    return RenewAuthToken().Then(details => Post(endpoint, data, customHeaders));
                }
                else
                {
                    return Promise<UnityWebResponse>.Resolved(response);
                }
            });
        }

        public IPromise<UnityWebResponse> Get(string endpoint, string data = "", IEnumerable<KeyValuePair<string, string>> customHeaders = null)
        {
            return Get(endpoint, System.Text.Encoding.UTF8.GetBytes(data), customHeaders);
        }

        public IPromise<UnityWebResponse> Get(string endpoint, byte[] data, IEnumerable<KeyValuePair<string, string>> customHeaders = null)
        {
            // Both follow-up steps run only when runInternal resolves, and each passes the
            // response on unchanged.
            return runInternal("GET", endpoint, data, customHeaders)
                .Then(x => { UpdateRequestNumber(x); return x; })
                .Then(x => { DalleNia.PlayerTime.SyncPlayerTime(x); return x; });
        }

        public IPromise<UnityWebResponse> Post(string endpoint, string data = "", IEnumerable<KeyValuePair<string, string>> customHeaders = null)
        {
            return Post(endpoint, System.Text.Encoding.UTF8.GetBytes(data), customHeaders);
        }

        public IPromise<UnityWebResponse> Post(string endpoint, byte[] data, IEnumerable<KeyValuePair<string, string>> customHeaders = null)
        {
            return runInternal("POST", endpoint, data, customHeaders)
                .Then(x => { UpdateRequestNumber(x); return x; })
                .Then(x => { DalleNia.PlayerTime.SyncPlayerTime(x); return x; });
        }

        private IPromise<UnityWebResponse> runInternal(string verb, string endpoint, byte[] data, IEnumerable<KeyValuePair<string, string>> customHeaders = null)
        {
            // A fresh request is built per call; the buffer download handler keeps the whole
            // response body in memory.
            UnityWebRequest request = new UnityWebRequest(url + endpoint);
            request.downloadHandler = new DownloadHandlerBuffer();
            // Zero-length data leaves the request without an upload handler, so it is sent with no
            // body.
            if (data.Length > 0)
            {
                request.uploadHandler = new UploadHandlerRaw(data);
            }
            request.method = verb;

            // Device info travels as a JSON header holding the platform and the device id set.
            JObject deviceInfo = new JObject();
            deviceInfo["platform"] = UnityCommon.DeviceInfo.Platform;
            JToken ids = JObject.FromObject(UnityCommon.DeviceInfo.IDs);
            deviceInfo["device_ids"] = ids;
            string deviceInfoStr = JsonConvert.SerializeObject(deviceInfo);

            // With no token, the Authorization header is sent empty rather than omitted.
            request.SetRequestHeader("Authorization", authorizationToken ?? string.Empty);
            request.SetRequestHeader("RequestNumber", requestNumber.ToString());
            request.SetRequestHeader("CohortID", cohortID.ToString());
            request.SetRequestHeader("Platform", Singleton.SingletonBehaviour<DLC.GlobalLookupManager>.Instance.platform);
            request.SetRequestHeader("ClientVersion", clientVersion);
            request.SetRequestHeader("DeviceInfo", deviceInfoStr);
            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("Accept-Encoding", "gzip");
            request.chunkedTransfer = false;

            // Custom headers are set after the defaults, so they are applied last.
            if (customHeaders != null)
            {
                foreach (var header in customHeaders)
                {
                    request.SetRequestHeader(header.Key, header.Value);
                }
            }

            // Finally disposes the request whether the run resolves or rejects, so later steps
            // work only with the UnityWebResponse.
            return Singleton.SingletonBehaviour<WebRequestRunner>.Instance.Run(request)
                .Finally(() => request.Dispose());
        }

        /// <summary>
        /// Only a response below 300 that carries NextRequestNumber changes the counter. Example: a
        /// 200 with NextRequestNumber 42 sets requestNumber to 42, so the next request sends
        /// RequestNumber 42, while a 401 or 500 leaves it unchanged. The header must parse as an
        /// unsigned decimal, or ulong.Parse throws and the promise chain rejects.
        /// </summary>
        private void UpdateRequestNumber(UnityWebResponse response)
        {
            string requestNumberStr;
            if (response.responseCode < 300 && response.responseHeaders.TryGetValue("NextRequestNumber", out requestNumberStr))
            {
                requestNumber = ulong.Parse(requestNumberStr);
            }
        }
    }
}
