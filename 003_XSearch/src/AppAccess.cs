/*
 * Wraps the program's calls to a remote service and a product website: it checks an activation
 * input, reports errors, compares the running assembly version with the one the service publishes,
 * and opens web pages in the default handler. Every service call goes through GetWebResponse,
 * which does a blocking HTTP GET with a 30-second timeout and returns the body as text. SendWebGet
 * is the variant that ignores both the body and any failure. Request URLs are built from the
 * ServiceAddress setting by filling query placeholders with escaped values.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Diagnostics;
using System.Net;
using System.IO;

namespace X_Search
{
    static class AppAccess
    {
        /// <summary>
        /// The {0} placeholder receives the Uri.EscapeDataString form of the input, so spaces or
        /// ampersands in it cannot split the query string.
        /// </summary>
        private static string activation = Properties.Settings.Default.ServiceAddress + "Validation/Activate?input={0}";
        private static string currentVersion = Properties.Settings.Default.ServiceAddress + "validation/currentversion";
        private static string downloadPage = @"http://productsite.example/Product#download";
        private static string tutorial = @"http://productsite.example/tutorial/Concepts";
        private static string error = Properties.Settings.Default.ServiceAddress + "Error/Add?message={0}&stack={1}";
        public static bool Activate(string input)
        {
            // A null input is sent as an empty value. The result is true only if the raw response
            // text contains the exact sequence "Valid":true, so a body with a space after the
            // colon counts as false. Network errors from GetWebResponse are not caught here and
            // reach the caller.
            return GetWebResponse(string.Format(activation, Uri.EscapeDataString(input ?? string.Empty))).Contains("\"Valid\":true");
        }

        public static void SendError(string message, string stack)
        {
            string messageExtract = message;
            // Long values are cut before escaping. A 500-character message keeps its first 299
            // characters, while one of exactly 300 is sent whole; the stack is handled the same
            // way with 1500 and 1499.
            if (message.Count() > 300)
            {
                messageExtract = message.Substring(0, 299);
            }

            string stackExtract = stack;
            if (stack.Count() > 1500)
            {
                stackExtract = stack.Substring(0, 1499);
            }

            GetWebResponse(string.Format(error, Uri.EscapeDataString(messageExtract), Uri.EscapeDataString(stackExtract)));
        }

        public static bool IsNewVersion()
        {
            try
            {
                var latestVersionText = GetWebResponse(currentVersion).Trim('"');
                var latestVersion = new Version(latestVersionText);
                var thisVersion = Application.ResourceAssembly.GetName().Version;
                if (latestVersion > thisVersion)
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        public static void OpenDownloadPage()
        {
            Process.Start(downloadPage);
        }

        public static void OpenTutorial()
        {
            Process.Start(tutorial);
        }


        public static string GetWebResponse(string url)
        {
            Uri resourceUri;
            Uri.TryCreate(url, UriKind.Absolute, out resourceUri);
            var responseValue = string.Empty;

            // creates the HttpWebRequest
            var request = WebRequest.Create(resourceUri) as HttpWebRequest;
            request.Timeout = 30000;//30 sec
            // Blocks the calling thread until the response arrives or 30 seconds pass; HTTP error
            // statuses and timeouts surface here as WebException.
            var response = request.GetResponse();
            var resStream = response.GetResponseStream();
            var encoding = System.Text.Encoding.GetEncoding("utf-8");

            if (resStream != null)
            {
                var reader = new StreamReader(resStream, encoding);
                responseValue = reader.ReadToEnd();

                resStream.Close();
                response.Close();
            }
            else
            {
                throw new Exception("Empty stream");
            }

            return responseValue;
        }

        public static void SendWebGet(string url)
        {
            try
            {
                Uri resourceUri;
                Uri.TryCreate(url, UriKind.Absolute, out resourceUri);

                // creates the HttpWebRequest
                var request = WebRequest.Create(resourceUri) as HttpWebRequest;
                request.Timeout = 30000;//30 sec
                var response = request.GetResponse();
                // Only sending the request matters, so the response is closed unread, and any
                // failure is swallowed by the empty catch.
                response.Close();
            }
            catch
            {
            }
        }
        
    }

    
}
