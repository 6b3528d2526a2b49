using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Integration.BankIntegration.ICICI;

namespace Integration.Tests
{
    [Collection("stubs")]
    public class ICICITests
    {
        private static PaymentTransactionRequest Request(string transactionId)
        {
            // Every request shares the same aggregator, corporate, user and URN, so only
            // transaction_id tells them apart.
            return new PaymentTransactionRequest { Agregator = "AGGR0001", corp_id = "CORP123456", user_id = "USER01", urn = "URN0001", transaction_id = transactionId };
        }

        [Fact]
        public void EachPaymentGetsItsStatusFromTheBank()
        {
            IntegrationRetObject ret = Payment_TransactionStatus(new List<PaymentTransactionRequest>
            {
                Request("5f2b9c7e-1a2d-4e8f-9b3c-6d7e8f9a0b1c"),
                Request("a81c3f0e-6b7d-4c2a-9e5f-1d3b7c9e2a4f"),
                Request("11111111-2222-3333-4444-555555555555")
            });

            Assert.Equal(IntegrationReturnCode.Ok, ret.ReturnCode);
            JObject[] statuses = JArray.Parse(ret.JsonDataTable).Cast<JObject>().ToArray();
            Assert.Equal(new[] { "5f2b9c7e-1a2d-4e8f-9b3c-6d7e8f9a0b1c", "a81c3f0e-6b7d-4c2a-9e5f-1d3b7c9e2a4f", "11111111-2222-3333-4444-555555555555" }, statuses.Select(s => (string)s["transaction_id"]));
            // Only a Success status counts as Ok. PENDING comes back as Error, just as FAILURE
            // does.
            Assert.Equal(new[] { (int)IntegrationReturnCode.Ok, (int)IntegrationReturnCode.Error, (int)IntegrationReturnCode.Error }, statuses.Select(s => (int)s["ReturnCode"]));
            Assert.Equal(new[] { "Success", "PENDING", "FAILURE" }, statuses.Select(s => (string)s["error_message"]));
            Assert.Equal("ICIC226311234567", (string)statuses[0]["utr_no"]);
        }

        [Fact]
        public void ARefusedCorporateIsAnErrorForEachPaymentAndTheLoopGoesOn()
        {
            PaymentTransactionRequest first = Request("5f2b9c7e-1a2d-4e8f-9b3c-6d7e8f9a0b1c");
            PaymentTransactionRequest second = Request("a81c3f0e-6b7d-4c2a-9e5f-1d3b7c9e2a4f");
            first.corp_id = second.corp_id = "CORP999999";

            IntegrationRetObject ret = Payment_TransactionStatus(new List<PaymentTransactionRequest> { first, second });

            JObject[] statuses = JArray.Parse(ret.JsonDataTable).Cast<JObject>().ToArray();
            Assert.Equal(new[] { (int)IntegrationReturnCode.Error, (int)IntegrationReturnCode.Error }, statuses.Select(s => (int)s["ReturnCode"]));
            Assert.Equal(new[] { "FAILURE", "FAILURE" }, statuses.Select(s => (string)s["error_message"]));
        }

        [Fact]
        public void AnEmptyListIsRefused()
        {
            // An empty list is refused, with a message that names the lstInfo argument.
            Assert.Equal("Invalid Input: lstInfo", Payment_TransactionStatus(new List<PaymentTransactionRequest>()).Message);
        }
    }
}
