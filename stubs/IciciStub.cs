// Stand-in for ICICI bank's payment status enquiry that BankIntegration.ICICI calls, under /icici/.
// It holds one corporate and a book of made-up payments (icici-transactions.json); requests come
// encrypted to the made-up bank key in keys/bank.pfx and answers go back encrypted to keys/client.cer.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class IciciStub
    {
        public const string Prefix = "/icici/";
        public string AggregatorId = "AGGR0001";
        public string CorporateId = "CORP123456";
        public string UserId = "USER01";
        public string Urn = "URN0001";
        public readonly JArray Book = JArray.Parse(File.ReadAllText(StubServer.FromBase("icici-transactions.json")));

        private readonly X509Certificate2 bankKey = new X509Certificate2(StubServer.FromBase("keys/bank.pfx"), "bank-stub");
        private readonly X509Certificate2 clientCertificate = new X509Certificate2(StubServer.FromBase("keys/client.cer"));

        /// <summary>
        /// POST .../TransactionInquiry: the payment's status from the book, encrypted for the client.
        /// </summary>
        public string Handle(HttpListenerRequest request)
        {
            if (request.HttpMethod != "POST" || !request.Url.AbsolutePath.EndsWith("/TransactionInquiry"))
            {
                return null;
            }
            JObject inquiry;
            using (RSA rsa = bankKey.GetRSAPrivateKey())
            {
                inquiry = JObject.Parse(Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(StubServer.ReadBody(request)), RSAEncryptionPadding.Pkcs1)));
            }
            Console.WriteLine("icici: inquiry " + inquiry.ToString(Formatting.None));
            JObject answer;
            JToken payment = Book.FirstOrDefault(t => (string)t["id"] == (string)inquiry["UNIQUEID"]);
            if ((string)inquiry["AGGRID"] != AggregatorId || (string)inquiry["CORPID"] != CorporateId || (string)inquiry["USERID"] != UserId || (string)inquiry["URN"] != Urn)
            {
                // A refused corporate gets no RESPONSE field, only STATUS and MESSAGE.
                answer = new JObject { ["STATUS"] = "FAILURE", ["MESSAGE"] = "Corporate not registered" };
            }
            else if (payment == null)
            {
                answer = new JObject { ["RESPONSE"] = "FAILURE", ["STATUS"] = "FAILURE", ["UTRNUMBER"] = "", ["MESSAGE"] = "Transaction not found" };
            }
            else
            {
                answer = new JObject { ["RESPONSE"] = "SUCCESS", ["STATUS"] = payment["status"], ["UTRNUMBER"] = payment["utr"], ["MESSAGE"] = "Transaction found" };
            }
            Console.WriteLine("icici: answer " + answer.ToString(Formatting.None));
            using (RSA rsa = clientCertificate.GetRSAPublicKey())
            {
                return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(answer.ToString(Formatting.None)), RSAEncryptionPadding.Pkcs1));
            }
        }
    }
}
