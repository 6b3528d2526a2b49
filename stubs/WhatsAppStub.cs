// Stand-in for the WhatsApp sending service that WhatsAppIntegration.SendWhatsAppMessage posts to.
// It holds one account, records each message it accepts and sends nothing anywhere.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class WhatsAppMessage
    {
        public string receiverMobileNo;
        public string recipientIds;
        public string message;
        public List<string> attachments;
    }

    public class WhatsAppStub
    {
        public const string Prefix = "/whatsapp/";
        public string UserName = "wa-user";
        public string Password = "wa-secret";
        public readonly List<WhatsAppMessage> Messages = new List<WhatsAppMessage>();

        /// <summary>
        /// POST: checks the account and records the message; GET: lists the messages so far.
        /// </summary>
        public string Handle(HttpListenerRequest request)
        {
            if (request.HttpMethod == "GET")
            {
                return JsonConvert.SerializeObject(Messages, Formatting.Indented);
            }
            List<StubFile> files = new List<StubFile>();
            NameValueCollection form = StubServer.ReadForm(request, files);
            if (form["username"] != UserName || form["password"] != Password)
            {
                Console.WriteLine("whatsapp: refused, wrong username or password");
                return new JObject { ["success"] = false, ["message"] = "Invalid username or password" }.ToString(Formatting.None);
            }
            WhatsAppMessage message = new WhatsAppMessage
            {
                receiverMobileNo = form["receiverMobileNo"],
                recipientIds = form["recipientIds"],
                message = form["message"],
                attachments = files.Where(f => f.Field == "uploadFile").Select(f => f.Name + " (" + f.Data.Length + " bytes)").ToList()
            };
            Messages.Add(message);
            Console.WriteLine("whatsapp: sent " + JsonConvert.SerializeObject(message));
            return new JObject { ["success"] = true, ["message"] = "Message sent", ["id"] = Messages.Count }.ToString(Formatting.None);
        }
    }
}
