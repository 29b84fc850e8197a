/*
 * AMCRestHost sends GET and POST requests to a REST service on localhost port 3276 under
 * AMCServices and always hands back a string. On success that string is the response body. On a
 * WebException it is instead JSON serialized from an ExceptionError with ErrorCode -1 and the
 * exception's message, so callers must inspect the text to tell the two apart. The URI-based Post
 * installs a process-wide certificate callback before each send. The callback accepts certificates
 * with policy errors only for loopback requests. Get and the request-based Post do not install it,
 * so their HTTPS calls use whatever callback is already set.
 */
using System.Net;

using System;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Security.Principal;
using System.Resources;
using Microsoft.Win32;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Text;

namespace NORLEVEL
{
    internal class AMCRestHost
    {
        /// <summary>
        /// Has three outcomes: the body on success, error JSON on WebException, or an empty string
        /// after any other exception has been logged.
        /// </summary>
        public string Get(string uri)
        {
            Console.Write("Calling GET \n");
            HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(uri);
            httpRequest.Method = "GET";
            // Timeout is in milliseconds, so 500000 allows 500 seconds.
            httpRequest.Timeout = 500000;

            try
            {
                using (StreamReader streamReader = new StreamReader(((HttpWebResponse)httpRequest.GetResponse()).GetResponseStream()))
                {
                    return streamReader.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                Log.Trace("Operation completed with error");
                Log.Debug("Exception: " + ex.Message);
                ExceptionError exceptionError = new ExceptionError();
                exceptionError.error.ErrorCode = -1;
                exceptionError.error.ErrorMessage = ex.Message;
                string errorJson = string.Empty;
                ExceptionError.Serialize(exceptionError, ref errorJson);
                return errorJson;
            }
            catch (Exception)
            {
                Log.Trace("Operation completed with error");
            }
            // Reached only from the general catch, because success and WebException both return
            // earlier.
            return "";
        }

        public string CallRestGetApi(string command)
        {
            return Get("https://localhost:3276/AMCServices/" + command);
        }

        /// <summary>
        /// The caller must build the request completely, including method, headers and any body
        /// already written, because it is sent as given.
        /// </summary>
        public string CallRestApi(HttpWebRequest request)
        {
            return Post(request);
        }

        public string CallRestApi(string command, string request)
        {
            return Post("https://localhost:3276/AMCServices/" + command, request, "application/json");
        }

        public string Post(string uri, string data, string contentType)
        {
            // Matched by substring, so any URI containing either command text is left out of the
            // trace log.
            if (!uri.Contains(Command.ACTIVITYLOG) && !uri.Contains(Command.POWERSTATUS))
                Log.Trace("REST URI: " + uri);

            string responseString = null;
            // Preset to code 0 and an empty message, but only serialized after a WebException, so
            // it always leaves with -1.
            ExceptionError exceptionError = new ExceptionError();
            exceptionError.error.ErrorCode = 0;
            exceptionError.error.ErrorMessage = string.Empty; 

            try
            {
                // Runs on every call and replaces the global callback each time.
                IgnoreBadCertificates();

                byte[] dataToSend;

                // Prepare web request...
                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(uri);
                httpRequest.Method = "POST";
                httpRequest.ContentType = contentType;
                dataToSend = Encoding.UTF8.GetBytes(data);
                // The length counts UTF-8 bytes, not characters: "é" is one character but two
                // bytes.
                httpRequest.ContentLength = dataToSend.Length;
                httpRequest.KeepAlive = true;
                httpRequest.Timeout = 500000;

                // The body must be fully written and the stream closed before GetResponse is
                // called.
                using (Stream stream = httpRequest.GetRequestStream())
                {
                    stream.Write(dataToSend, 0, dataToSend.Length);
                }

                using (HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse())
                {
                    using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream()))
                    {
                        responseString = streamReader.ReadToEnd();
                    }
                }

                return responseString;
            }
            catch (WebException ex)
            {
                responseString = null;
                exceptionError.error.ErrorCode = -1;
                exceptionError.error.ErrorMessage = ex.Message;
            }

            string errorJson = string.Empty;
            ExceptionError.Serialize(exceptionError, ref errorJson);
            return errorJson;
        }

        /// <summary>
        /// Sets no certificate callback and writes no body; it only reads the response of a request
        /// prepared elsewhere.
        /// </summary>
        public string Post(HttpWebRequest request)
        {
            Log.Trace("REST URI: " + request.Address.ToString());

            string responseString = null;
            ExceptionError exceptionError = new ExceptionError();
            exceptionError.error.ErrorCode = 0;
            exceptionError.error.ErrorMessage = string.Empty;  

            try
            {
                using (HttpWebResponse httpResponse = (HttpWebResponse)request.GetResponse())
                {
                    using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream()))
                    {
                        responseString = streamReader.ReadToEnd();
                    }
                }

                return responseString;
            }
            catch (WebException ex)
            {
                responseString = null;
                exceptionError.error.ErrorCode = -1;
                exceptionError.error.ErrorMessage = ex.Message;

                // Matching is done on the English message text, so a closed connection is reported
                // as a timeout only when the message wording matches.
                if (ex.Message.Contains("The underlying connection was closed"))
                {
                    exceptionError.error.ErrorMessage = "The operation has timed out.";
                }
            }

            string errorJson = string.Empty;
            ExceptionError.Serialize(exceptionError, ref errorJson);
            return errorJson;
        }

        /// <summary>
        /// ServicePointManager holds one callback for the whole process, so this affects every
        /// later HTTPS request, not just this class's requests.
        /// </summary>
        public static void IgnoreBadCertificates()
        {
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(AcceptValidOrLoopbackCertificate);
        }

        private static bool AcceptValidOrLoopbackCertificate(object sender, X509Certificate certification, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;

            HttpWebRequest request = sender as HttpWebRequest;
            return request != null && request.RequestUri != null && request.RequestUri.IsLoopback;
        }
    }
}
