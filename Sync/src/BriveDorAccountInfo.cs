/*
 * Queries a remote account-check endpoint for a user and returns the raw response text or an error
 * string. GetBriveDorAccountInfo looks up the password through EVSAPI, builds a GET query with
 * escaped values and hands it to ExecuteApi. ExecuteApi attaches a client certificate from
 * ScriptHandler, sends the request and reads the whole body. Neither method throws: every failure
 * is logged through TraceWriter and turned into a string starting with "Error", so callers must
 * check the returned text rather than catch exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Sync
{
    public class BriveDorAccountInfo
    {
        /// <summary>
        /// Returns the endpoint's response body unchanged (the query asks for json=yes) or an error
        /// string; a null or empty user name returns early, before EVSAPI is called.
        /// </summary>
        public static string GetBriveDorAccountInfo(string sUserName)
        {
            if (string.IsNullOrEmpty(sUserName))
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE,
                    "Username or password is empty, aborting API call.");
                return "Error : Username or password is missing.";
            }

            try
            {
                // ServicePointManager is process-wide, so forcing TLS 1.2 here also applies to
                // every later request in the same app domain.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                String password = EVSAPI.GetBriveDorPassword(sUserName);
                if (string.IsNullOrEmpty(sUserName) || string.IsNullOrEmpty(password))
                {
                    TraceWriter.Write(TraceWriter.TraceType.FAILURE,
                        "Username or password is empty, aborting API call.");
                    return "Error : password is missing.";
                }

                // Encode parameters
                string encodedUserId = Uri.EscapeDataString(sUserName);
                // EscapeDataString percent-encodes reserved characters, so a value such as "a&b"
                // becomes "a%26b" and cannot split the query into extra parameters.
                string encodedPassword = Uri.EscapeDataString(password);

                string url = $"https://app.service.example/appjsp/LiteSyncAccountCheck.jsp" +
                             $"?username={encodedUserId}&password={encodedPassword}&json=yes";

                const string httpMethod = "GET";
                var headers = new Dictionary<string, string>();
                // ExecuteApi writes a body only for POST or PUT, so for this GET the null body and
                // the media type are never sent.
                const string requestBody = null;
                const string mediaType = "application/x-www-form-urlencoded";

                return ExecuteApi(url, httpMethod, headers, requestBody, mediaType);
            }
            catch (Exception ex)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE,
                    "Exception in GetBriveDorAccountInfo: " + ex.ToString());
                return "Error occurred: " + ex.Message;
            }
        }

        /// <summary>
        /// Sends one request and returns the response body; for a WebException it returns the
        /// message plus any server error body. The client certificate is loaded on every call, so a
        /// failure to load it ends in the general catch.
        /// </summary>
        internal static string ExecuteApi(string url, string httpMethod,
            Dictionary<string, string> headers, string requestBody, string mediaType)
        {
            try
            {
                // Create HTTP request
                var request = (HttpWebRequest)WebRequest.Create(url);
				byte[] cert = ScriptHandler.GetClientCertificate();
				request.ClientCertificates.Add(new X509Certificate2(cert));
                request.Method = httpMethod;

                // Add headers
                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        TraceWriter.Write(TraceWriter.TraceType.INFORMATION,
                            "Adding header: " + header.Key + " = " + header.Value);

                        // Indexer assignment replaces any existing value for the same header name
                        // rather than adding a second one.
                        request.Headers[header.Key] = header.Value;
                    }
                }

                // Add request body for POST/PUT
                if (httpMethod == "POST" || httpMethod == "PUT")
                {
                    // A POST or PUT with an empty body sets neither content type nor content
                    // length.
                    if (!string.IsNullOrEmpty(requestBody))
                    {
                        TraceWriter.Write(TraceWriter.TraceType.INFORMATION,
                            "Writing request body.");

                        byte[] bodyBytes = Encoding.UTF8.GetBytes(requestBody);
                        request.ContentType = mediaType;
                        request.ContentLength = bodyBytes.Length;

                        using (var stream = request.GetRequestStream())
                            stream.Write(bodyBytes, 0, bodyBytes.Length);
                    }
                }

                // Execute request
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    // GetResponse throws WebException for non-success statuses, so this block only
                    // sees successful responses.
                    TraceWriter.Write(TraceWriter.TraceType.INFORMATION,
                        "Received HTTP response. Status code: " + ((int)response.StatusCode));

                    using (var stream = response.GetResponseStream())
                    using (var reader = new StreamReader(stream))
                    {
                        string result = reader.ReadToEnd();

                        TraceWriter.Write(TraceWriter.TraceType.INFORMATION,
                            "Response length: " + result.Length);

                        return result;
                    }
                }
            }
            catch (WebException ex)
            {
                string errorMessage = ex.Message;

                // If the server returned a response, read its body
                if (ex.Response != null)
                {
                    // When the server answered with an error status, its body is appended after
                    // the exception message, and the attached response is disposed once it has
                    // been read.
                    using (var errorResp = (HttpWebResponse)ex.Response)
                    using (var errorStream = errorResp.GetResponseStream())
                    using (var reader = new StreamReader(errorStream))
                    {
                        string serverResponse = reader.ReadToEnd();
                        errorMessage += " | Server response: " + serverResponse;
                    }
                }

                TraceWriter.Write(TraceWriter.TraceType.FAILURE,
                    "WebException in ExecuteApi: " + errorMessage);

                return "Error occurred: " + errorMessage;
            }
            catch (Exception ex)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE,
                    "Exception in ExecuteApi: " + ex.ToString());

                // Only ex.Message reaches the caller; the full exception text goes to the trace
                // log.
                return "Error occurred: " + ex.Message;
            }
        }
    }
}
