/*
 * Builds a taxpayer-search address from appSettings, sends a GET or POST request to it and returns
 * the reply as text, with SearchTaxPayerResponse as the string-field shape of a search result.
 * getUrl returns either a URL or text beginning "Error". postData makes GETs itself through
 * WebClient and passes POSTs to postDataGetByteArray, which writes the body and collects the raw
 * reply bytes that postData decodes as UTF-8. Exceptions from either path are caught in postData
 * and returned as text beginning "POSTERROR:", so neither request method throws to its caller.
 */
using System;
using System.Configuration;
using System.Runtime.Serialization;
using System.Linq;
using System.Data;
using System.Net;
using System.Threading;
using Newtonsoft.Json;
using System.IO;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Text;

namespace Integration
{
    public static partial class GSPIntegrationService
    {
        public partial class TaxPro
        {
            public enum urlType
            {
                SearchTaxPayer
            }

            /// <summary>
            /// Get makes postData download with WebClient; Post sends the work to
            /// postDataGetByteArray.
            /// </summary>
            public enum requestType
            {
                Get,
                Post
            }

            /// <summary>
            /// Builds the GSP address for a call from the appSettings GSPBaseURL, GSPAspId and
            /// GSPAspPassword; text beginning "Error" when a setting it needs is missing. The seven
            /// strings after gst_no are the other calls' parts and stay blank for the search.
            /// </summary>
            private static string getUrl(urlType urltype, string gst_no, string extra1, string extra2, string extra3, string extra4, string extra5, string extra6, string extra7)
            {
                string baseUrl = ConfigurationManager.AppSettings["GSPBaseURL"];
                string aspId = ConfigurationManager.AppSettings["GSPAspId"];
                string aspPassword = ConfigurationManager.AppSettings["GSPAspPassword"];
                // Whitespace-only values count as missing, so a setting of "  " also yields the
                // Error text.
                if (string.IsNullOrWhiteSpace(baseUrl) || string.IsNullOrWhiteSpace(aspId) || string.IsNullOrWhiteSpace(aspPassword))
                {
                    return "Error: appSettings GSPBaseURL, GSPAspId and GSPAspPassword are required";
                }
                // Each value is escaped so reserved characters stay inside its parameter; an aspId
                // of "a&b" is sent as "a%26b". A null gst_no gives an empty Gstin= rather than
                // throwing.
                return baseUrl.TrimEnd('/') + "/search?aspid=" + Uri.EscapeDataString(aspId) + "&password=" + Uri.EscapeDataString(aspPassword)
                    + "&Action=TP&Gstin=" + Uri.EscapeDataString(gst_no ?? "");
            }

            /// <summary>
            /// Gives the response text: a GET for requestType.Get, else a POST of dataString. A
            /// failed request comes back as text beginning "POSTERROR:".
            /// </summary>
            private static string postData(string url, string dataString, requestType rtype)
            {
                try
                {
                    if (rtype == requestType.Get)
                    {
                        using (WebClient client = new WebClient())
                        {
                            client.Encoding = Encoding.UTF8;
                            // DownloadString decodes with client.Encoding, so GET replies are read
                            // as UTF-8 like the POST path.
                            return client.DownloadString(url);
                        }
                    }
                    return Encoding.UTF8.GetString(postDataGetByteArray(url, dataString, rtype));
                }
                catch (Exception ex)
                {
                    // Only the message is kept. WebRequest and WebClient throw on 4xx/5xx
                    // statuses, so HTTP errors come back as text here too.
                    return "POSTERROR:" + ex.Message;
                }
            }

            private static byte[] postDataGetByteArray(string url, string dataString, requestType rtype)
            {
                byte[] resultByteArray;
                const int maxSize = 4096;
                var buffer = new byte[maxSize];


                // This setting is process-wide and affects later connections made anywhere in the
                // application.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                System.Net.WebRequest request = System.Net.WebRequest.Create(url);
                request.Method = "POST";
                // The timeout is in milliseconds: 12,000,000 ms is 12,000 seconds, or 200 minutes.
                request.Timeout = 12000000;
                // UTF-8 keeps non-ASCII names and addresses; ContentLength is the byte count.
                byte[] yBytes = System.Text.Encoding.UTF8.GetBytes(dataString);
                // With an empty body, no ContentLength is set and the request stream is never
                // opened.
                if (dataString.Length > 0)
                {
                    request.ContentLength = yBytes.Length;
                    System.IO.Stream os = request.GetRequestStream();
                    os.Write(yBytes, 0, yBytes.Length);
                    // Closing the stream completes the body before GetResponse is called.
                    os.Close();
                }
                using (System.Net.WebResponse resp = request.GetResponse())
                {
                    using (System.IO.Stream stream = resp.GetResponseStream())
                    {
                        using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                        {
                            // Read returns 0 only at the end of the stream. A 10,000-byte reply
                            // arrives as chunks of 4096, 4096 and 1808 bytes before the loop
                            // stops.
                            while (true)
                            {
                                int bytesRead = stream.Read(buffer, 0, buffer.Length);
                                if (bytesRead == 0)
                                {
                                    break;
                                }
                                ms.Write(buffer, 0, bytesRead);
                            }
                            resultByteArray = ms.ToArray();
                        }
                    }
                }
                return resultByteArray;
            }




            /// <summary>
            /// Every field is a string, so values such as reg_date, state_code and pincode are kept
            /// exactly as received and never parsed.
            /// </summary>
            [DataContract]
            public class SearchTaxPayerResponse
            {
                [DataMember]
                public string description;
                [DataMember]
                public string company_name;
                [DataMember]
                public string contact_person;
                [DataMember]
                public string gstin;
                [DataMember]
                public string reg_date;
                [DataMember]
                public string status;
                [DataMember]
                public string gst_type;
                [DataMember]
                public string address;
                [DataMember]
                public string state_code;
                [DataMember]
                public string state_id;
                [DataMember]
                public string city;
                [DataMember]
                public string pincode;
                [DataMember]
                public string pan;
            }
        }
    }
}
