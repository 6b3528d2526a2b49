/*
 * Sends text messages, with optional file attachments, to a remote HTTP messaging API. One path
 * posts a raw UTF-8 body with WebRequest and returns the response text, or the error text marked
 * with a "POSTERROR:" prefix. The other path takes a RequestInfo and splits its recipients into
 * plain numbers and entries containing "@". It then sends one RestSharp form request for each
 * non-empty group, individuals first, and each request carries the credentials, the message and
 * any attachment files that exist.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text;

namespace Integration
{
    public static class WhatsAppIntegration
    {
        /// <summary>
        /// Does not throw. Any failure comes back as "POSTERROR:" plus the exception message, so
        /// callers must check for that prefix to tell errors from response bodies.
        /// </summary>
        static string SendWhatsAppMessageNew(string dataString)
        {
            string url = "https://app.messageautosender.com/api/v1/message/create";
            string result = string.Empty;

            // Both handles are declared outside the try so that finally can close them whether or
            // not the request threw.
            WebResponse response = null;
            Stream dataStream = null;

            try
            {
                // ContentLength needs the byte count, not the character count: "é" is one char but
                // two UTF-8 bytes.
                var bytes = Encoding.UTF8.GetBytes(dataString);
                // This setting is process-wide, so connections opened elsewhere afterwards also
                // use TLS 1.2 only.
                ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                var request = WebRequest.Create(url);
                request.Timeout = 30000;
                request.ContentType = "application/json,multipart/form-data";
                request.Method = "POST";
                request.ContentLength = bytes.Length;
                request.Headers.Add("Authorization", "Basic <BASIC_AUTH_CREDENTIALS>");
                dataStream = request.GetRequestStream();
                dataStream.Write(bytes, 0, bytes.Length);
                // Closing the request stream ends the body before GetResponse is called; the
                // second Close in finally does no harm.
                dataStream.Close();

                response = request.GetResponse();
                if (response != null)
                {
                    using (var stream = new System.IO.StreamReader(response.GetResponseStream()))
                    {
                        result = stream.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                // GetResponse raises a WebException for timeouts and non-success HTTP statuses, so
                // those cases also land here.
                result = "POSTERROR:" + ex.Message;
            }
            finally
            {
                if (dataStream != null)
                    dataStream.Close();
                if (response != null)
                    response.Close();
            }
            return result;
        }

        /// <summary>
        /// Sends WhatsApp message with attachments support
        /// </summary>
        /// <param name="info"></param>
        public static void SendWhatsAppMessage(RequestInfo info)
        {
            // One client is reused for every batch below.
            var client = new RestClient(info.url);

            // Split comma-separated phone numbers
            var phoneNumbers = info.phone_no.Split(',');

            // Separate phone numbers and group IDs
            string mobileNumbers = "";  // Comma-separated mobile numbers
            string groupIds = "";       // Format: "xxx@g.us,yyy@g.us"

            foreach (var number in phoneNumbers)
            {
                if (number.Contains("@"))
                {
                    groupIds += number + ",";
                }
                else
                {
                    mobileNumbers += number + ",";
                }
            }

            // Prepare receiver data for API calls
            // We'll send to both individuals and groups separately
            var receiverBatches = new List<string>();

            // An empty phone_no splits into one empty entry, which makes mobileNumbers ",". That
            // is not whitespace, so an empty receiver batch is still sent.
            if (!string.IsNullOrWhiteSpace(mobileNumbers))
            {
                // This drops the trailing comma, turning "123,456," into "123,456".
                receiverBatches.Add(mobileNumbers.Remove(mobileNumbers.Length - 1));
            }

            if (!string.IsNullOrWhiteSpace(groupIds))
            {
                receiverBatches.Add(groupIds.Remove(groupIds.Length - 1));
            }

            try
            {
                // Send to each batch separately (individuals first, then groups)
                foreach (var receiverData in receiverBatches)
                {
                    // A fresh request for each batch keeps one batch's parameters and files out of
                    // the next.
                    var request = new RestRequest(Method.POST);
                    request.RequestFormat = DataFormat.Json;
                    request.Timeout = 30000;

                    // Add form parameters
                    request.AddParameter("username", info.user_name);
                    request.AddParameter("password", info.password);
                    request.AddParameter("message", info.message);

                    // Add file attachments if provided
                    if (info.attachment_paths != null && info.attachment_paths.Count > 0)
                    {
                        // The files are read from disk again for every batch; blank or missing
                        // paths are skipped without notice.
                        foreach (var filePath in info.attachment_paths)
                        {
                            if (!string.IsNullOrWhiteSpace(filePath) && File.Exists(filePath))
                            {
                                string fileName = Path.GetFileName(filePath);
                                // Every attachment goes under the same field name, "uploadFile".
                                var file = FileParameter.Create(
                                    "uploadFile",
                                    File.ReadAllBytes(filePath),
                                    fileName
                                );
                                request.Files.Add(file);
                            }
                        }
                    }

                    // Set recipient based on type
                    if (receiverData.Contains("@"))
                    {
                        // Group IDs: Send as recipientIds only, leave receiverMobileNo empty
                        request.AddParameter("receiverMobileNo", "");
                        request.AddParameter("recipientIds", receiverData);
                    }
                    else
                    {
                        // Individual numbers: Send as receiverMobileNo only
                        request.AddParameter("receiverMobileNo", receiverData);
                    }

                    // Execute request for this batch
                    client.Execute(request);
                }
            }
            catch (Exception)
            {
            }
        }

        #region DataContract
        /// <summary>
        /// Request info including attachment support
        /// </summary>
        [DataContract]
        public class RequestInfo
        {
            /// <summary>
            /// This is the address given to the RestClient, and every batch is posted to it.
            /// </summary>
            [DataMember]
            public string url;

            /// <summary>
            /// The user name and password are sent as plain form fields in every request.
            /// </summary>
            [DataMember]
            public string user_name;

            [DataMember]
            public string password;

            /// <summary>
            /// This holds comma-separated recipients, and any entry containing "@" is sent as a
            /// group id rather than a mobile number.
            /// </summary>
            [DataMember]
            public string phone_no;

            [DataMember]
            public string message;

            /// <summary>
            /// List of file paths to attach (optional)
            /// Example: { "E:\\invoice.pdf", "E:\\shipping_label.jpg" }
            /// </summary>
            [DataMember]
            public List<string> attachment_paths;
        }
        #endregion
    }
}
