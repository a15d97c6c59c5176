/*
 * Sends UnityWebRequests on a coroutine and reports each result as a promise, first adding any
 * process-wide default headers that the request has not set itself.
 */
using RSG;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.Networking;

namespace RentaLia.Client
{
    public class WebRequestRunner : SingletonBehaviour<WebRequestRunner>
    {
        private static readonly Dictionary<string, string> defaultHeaders = new Dictionary<string, string>();

        public static void SetDefaultRequestHeader(string name, IConvertible value)
        {
            // Null removes the header; any other value is stored as its ToString text, replacing
            // an earlier one.
            if (value == null)
                defaultHeaders.Remove(name);
            else
                defaultHeaders[name] = value.ToString();
        }

        public IPromise<UnityWebResponse> Run(UnityWebRequest request)
        {
            var promise = new Promise<UnityWebResponse>();

            StartCoroutine(executeRequest(request, response =>
            {
                // Only network errors reject; an HTTP error status still resolves, with its code
                // in the UnityWebResponse.
                if (request.isNetworkError)
                {
                    promise.Reject(new UnityWebRequestException(request.responseCode, request.error));
                }
                else
                {
                    promise.Resolve(new UnityWebResponse(response));
                }
            }));

            return promise;
        }

        private IEnumerator executeRequest(UnityWebRequest request, Action<UnityWebRequest> callback)
        {
            foreach (var defaultHeader in defaultHeaders)
            {
                // Headers already set on the request keep their values, so per-request values win
                // over the defaults.
                if (request.GetRequestHeader(defaultHeader.Key) == string.Empty)
                {
                    request.SetRequestHeader(defaultHeader.Key, defaultHeader.Value);
                }
            }
            yield return request.SendWebRequest();
            callback(request);
        }
    }
}
