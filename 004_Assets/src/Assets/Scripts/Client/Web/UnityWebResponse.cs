/*
 * Wraps a finished UnityWebRequest, or an exception, as response code, error text, headers and
 * body bytes, inflating the body when the server sent it gzip-encoded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace RentaLia.Client
{
    public class UnityWebResponse
    {
        public long responseCode { get; private set; }
        public string errorMessage { get; private set; }
        public byte[] data { get; private set; }
        public IDictionary<string, string> responseHeaders { get; private set; }

        /// <summary>
        /// Decodes the body as UTF-8 on every read; for the exception form this is an empty string.
        /// </summary>
        public string stringValue { get { return Encoding.UTF8.GetString(data); } }

        public UnityWebResponse(UnityWebRequest response)
        {
            responseHeaders = response.GetResponseHeaders();
            responseCode = response.responseCode;
            errorMessage = response.error;

            // Only an exact, case-sensitive "gzip" header value triggers decompression; any other
            // value keeps the raw bytes.
            if (string.Equals(response.GetResponseHeader("Content-Encoding"), "gzip"))
            {
                using (var memStream = new MemoryStream(response.downloadHandler.data))
                using (var gzip = new GZipStream(memStream, CompressionMode.Decompress))
                {
                    data = ReadToEnd(gzip);
                }
            }
            else
            {
                data = response.downloadHandler.data;
            }
        }

        /// <summary>
        /// Exception form: the code is fixed at 400 and the headers stay null.
        /// </summary>
        public UnityWebResponse(Exception e)
        {
            responseCode = 400;
            errorMessage = e.Message;
            data = new byte[0];
        }

        /// <summary>
        /// Copies in 16384-byte chunks until Read returns 0; a 40000-byte body takes reads of
        /// 16384, 16384 and 7232.
        /// </summary>
        private static byte[] ReadToEnd(GZipStream gzip, int bufferSize = 16384)
        {
            var buffer = new byte[bufferSize];
            using (var memoryStream = new MemoryStream())
            {
                int count = 0;
                while ((count = gzip.Read(buffer, 0, bufferSize)) != 0)
                {
                    memoryStream.Write(buffer, 0, count);
                }
                return memoryStream.ToArray();
            }
        }
    }
}
