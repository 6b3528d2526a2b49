/*
 * Looks up taxpayers through SearchTaxPayer against the shared stub server. A known GSTIN gives
 * its record as JSON in JsonDataTableExtn and a readable summary in JsonDataTable. An unknown
 * GSTIN still gives Ok, with an empty summary and a record whose fields are all null.
 */
using System;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Integration.Tests
{
    [Collection("stubs")]
    public class GSPSearchTaxPayerTests
    {
        [Fact]
        public void AKnownGstinGivesTheRecordAndItsSummary()
        {
            IntegrationRetObject ret = GSPIntegrationService.TaxPro.SearchTaxPayer("29ABCDE1234F1Z5");

            Assert.Equal(IntegrationReturnCode.Ok, ret.ReturnCode);
            JObject record = JObject.Parse(ret.JsonDataTableExtn);
            Assert.Equal("Rao Traders", (string)record["company_name"]);
            Assert.Equal("Asha Rao", (string)record["contact_person"]);
            // The PAN is the ten characters that follow the two-digit state code in the GSTIN.
            Assert.Equal("ABCDE1234F", (string)record["pan"]);
            Assert.Equal("Karnataka", (string)record["state_id"]);
            Assert.Equal("560038", (string)record["pincode"]);
            // The address parts are joined into three lines with Environment.NewLine.
            Assert.Equal("14 2nd Floor Lakeview Complex" + Environment.NewLine + "MG Road Indiranagar" + Environment.NewLine + "Karnataka Bengaluru 560038", (string)record["address"]);
            Assert.StartsWith("Company Name: Rao Traders" + Environment.NewLine + "GSTN No: 29ABCDE1234F1Z5" + Environment.NewLine, ret.JsonDataTable);
            Assert.Contains("Status: Active Type: Regular", ret.JsonDataTable);
            Assert.Equal(ret.JsonDataTable, (string)record["description"]);
        }

        [Fact]
        public void AnUnknownGstinGivesOkWithAnEmptyRecord()
        {
            IntegrationRetObject ret = GSPIntegrationService.TaxPro.SearchTaxPayer("24ZZZZZ9999Z1Z9");

            Assert.Equal(IntegrationReturnCode.Ok, ret.ReturnCode);
            Assert.Equal("", ret.JsonDataTable);
            Assert.All(JObject.Parse(ret.JsonDataTableExtn).Properties(), p => Assert.Equal(JTokenType.Null, p.Value.Type));
        }
    }
}
