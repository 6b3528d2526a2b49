using Integration.Models;
using Integration.Util.Amazon;
using Integration.Util.BlueDart;
using Integration.Util.API;
using System.Linq;
using Integration.Marketplaces.Util;
using Integration.Models.BlueDart;
using Integration.Models.TaxProModels;
using Integration.Providers.Biz2Credit;
using Integration.Models.Requests;
using Integration.Models.Responses;
using System.Data;
using System.Net;
using Integration.Models.PaytmModels;
using Integration.Marketplace.Flipkart;
using Integration.Models.Shiprocket.General;
using Integration.Models.Shiprocket;
using Integration.API.CommonMethods;
using Integration.Models.Bazaar;
using Integration.Util.Email;
using Integration.Util.DataBaseManager;
using Integration.API.SaleOrders;
using Integration.Util.API.Controllers;
using Integration.Util.API.Models;
using System.Threading;
using Integration.Amazon;
using Newtonsoft.Json;
using Integration.Storage;
using Integration.Job.Storage;
using VelnoVio_API.Controllers;
using System.IO;
using Integration.Integration.ViewModels;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Text;

namespace Integration
{
    public static partial class GSPIntegrationService
    {
        public partial class TaxPro
        {
            /// <summary>
            /// Posts dataString and returns the whole response body as bytes; rtype is not read
            /// here.
            /// </summary>
            private static byte[] postDataGetByteArray(string url, string dataString, requestType rtype)
            {
                byte[] resultByteArray;
                const int maxSize = 4096;
                var buffer = new byte[maxSize];


                // Sets TLS 1.2 process-wide, so every later HTTPS request in this AppDomain uses
                // it too.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                System.Net.WebRequest request = System.Net.WebRequest.Create(url);
                request.Method = "POST";
                // Timeout is in milliseconds: 12,000,000 ms is 200 minutes, so a stalled gateway
                // holds the caller that long.
                request.Timeout = 12000000;
                // ASCII maps each char to one byte, so yBytes.Length equals dataString.Length and
                // the ContentLength below matches.
                byte[] yBytes = System.Text.Encoding.ASCII.GetBytes(dataString);
                // An empty payload skips the body, and no request stream is opened.
                if (dataString.Length > 0)
                {
                    request.ContentLength = dataString.Length;
                    System.IO.Stream os = request.GetRequestStream();
                    os.Write(yBytes, 0, yBytes.Length);
                    os.Close();
                }
                using (System.Net.WebResponse resp = request.GetResponse())
                {
                    using (System.IO.Stream stream = resp.GetResponseStream())
                    {
                        using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                        {
                            // Read returns 0 only at end of stream; a read may return fewer than
                            // 4096 bytes, so only bytesRead bytes are copied.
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



        }
    }
}
