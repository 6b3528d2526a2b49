/*
 * Sends one WhatsApp request through the shared stub server, mixing plain numbers with a group id,
 * then checks that the stub received two messages, one per kind of recipient, each carrying only
 * the attachment that exists on disk.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Stubs;
using Xunit;

namespace Integration.Tests
{
    [Collection("stubs")]
    public class WhatsAppIntegrationTests
    {
        private readonly WhatsAppStub stub;

        public WhatsAppIntegrationTests(StubFixture fixture)
        {
            stub = fixture.Server.WhatsApp;
        }

        [Fact]
        public void SendsNumbersAndGroupsAsTwoMessagesWithTheAttachment()
        {
            string file = Path.Combine(Path.GetTempPath(), "wa-invoice.txt");
            // The second attachment path points at no file, so only this one is expected to
            // arrive.
            File.WriteAllText(file, "invoice 42");
            WhatsAppIntegration.SendWhatsAppMessage(new WhatsAppIntegration.RequestInfo
            {
                url = StubFixture.BaseUrl + "/whatsapp/api/v1/message/create",
                user_name = stub.UserName,
                password = stub.Password,
                phone_no = "9111111111,9222222222,1203630@g.us",
                message = "test send both",
                attachment_paths = new List<string> { file, "/no/such/file.pdf" }
            });

            // Filtering by message text keeps messages sent by other tests to the shared stub out
            // of the count.
            List<WhatsAppMessage> sent = stub.Messages.Where(m => m.message == "test send both").ToList();
            Assert.Equal(2, sent.Count);
            Assert.Equal("9111111111,9222222222", sent[0].receiverMobileNo);
            Assert.Null(sent[0].recipientIds);
            Assert.Equal("", sent[1].receiverMobileNo);
            Assert.Equal("1203630@g.us", sent[1].recipientIds);
            // "invoice 42" is 10 ASCII characters, hence 10 bytes; the missing file is not listed.
            Assert.All(sent, m => Assert.Equal(new List<string> { "wa-invoice.txt (10 bytes)" }, m.attachments));
        }
    }
}
