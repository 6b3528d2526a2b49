// Stand-in for the GST suvidha provider's taxpayer search that GSPIntegrationService.TaxPro calls,
// under /gsp/. It checks the ASP id and password and answers from the made-up register in
// taxpayers.json.
using System;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class GspStub
    {
        public const string Prefix = "/gsp/";
        public string AspId = "1600000001";
        public string AspPassword = "asp-secret";
        public readonly JArray Register = JArray.Parse(File.ReadAllText(StubServer.FromBase("taxpayers.json")));

        /// <summary>
        /// GET .../search?aspid=&amp;password=&amp;Action=TP&amp;Gstin=: the taxpayer's record, or an error JSON.
        /// </summary>
        public string Handle(HttpListenerRequest request)
        {
            if (request.HttpMethod != "GET" || !request.Url.AbsolutePath.EndsWith("/search"))
            {
                return null;
            }
            string gstin = request.QueryString["Gstin"];
            Console.WriteLine("gsp: search " + gstin);
            if (request.QueryString["aspid"] != AspId || request.QueryString["password"] != AspPassword)
            {
                return Error("GSP101", "Invalid ASP id or password");
            }
            if (request.QueryString["Action"] != "TP")
            {
                return Error("GSP102", "Unknown action");
            }
            JToken record = Register.FirstOrDefault(t => string.Equals((string)t["gstin"], gstin, StringComparison.OrdinalIgnoreCase));
            return record == null ? Error("SWEB_9035", "Invalid GSTIN / UID " + gstin) : record.ToString(Formatting.None);
        }

        private static string Error(string code, string message)
        {
            Console.WriteLine("gsp: refused: " + message);
            return new JObject { ["error"] = new JObject { ["error_cd"] = code, ["message"] = message } }.ToString(Formatting.None);
        }
    }
}
