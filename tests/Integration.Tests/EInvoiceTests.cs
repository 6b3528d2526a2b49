/*
 * Checks how GetEInvoice turns vouchers into UploadMain upload records, with no server involved.
 * Each test starts from the two-line interstate voucher that Voucher builds, changes only the
 * fields under test, and passes it through GetEInvoice. Refused vouchers leave the returned list
 * and become rows in dtResult, so tests read both. Expected figures are worked from taxable
 * amounts of 1000 and 1500 at 18 percent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xunit;
using static Integration.GSPIntegrationService.TaxPro.EInvoice;

namespace Integration.Tests
{
    public class EInvoiceTests
    {
        /// <summary>
        /// GetEInvoice writes a refused voucher here as one row with bill_no, irn and response.
        /// xUnit builds a new class instance for each test, so every test starts with an empty
        /// table.
        /// </summary>
        private readonly DataTable dtResult = new DataTable();

        public EInvoiceTests()
        {
            dtResult.Columns.Add("bill_no");
            dtResult.Columns.Add("irn");
            dtResult.Columns.Add("response");
        }

        /// <summary>
        /// The rate is taxable over qty rounded to two places. For 1000 over 3 that gives 333.33,
        /// while the upload expects 333.333, so in GST mode the unit price does not come from this
        /// field. All of the line's tax is IGST.
        /// </summary>
        private static EInvoiceDataDetailInput Line(string description, string hsn, decimal qty, decimal taxable, decimal igst)
        {
            return new EInvoiceDataDetailInput { item_description = description, hsn_code = hsn, barcode = hsn + "-BC", unit_name = "pcs", qty = qty, rate = Math.Round(taxable / qty, 2), amount = taxable, taxable = taxable, tax_rate = 18, tax_amount = igst, igst_tax_amount = igst };
        }

        /// <summary>
        /// A clean domestic voucher from Karnataka (29) to Delhi (07) with two lines.
        /// </summary>
        private static EInvoiceDataInput Voucher(string vno)
        {
            // The bill amount 2950 is the taxable 1000 + 1500 plus the IGST 180 + 270.
            return new EInvoiceDataInput
            {
                vid = "V-" + vno, vno = vno, vdate = new DateTime(2026, 3, 5), cancel_dt = IntegrationConvert.DBMinimumDate, approved = true,
                supply_type = SupplyType.B2B, invoice_type = InvoiceType.INV,
                location_name = "Rao Traders", location_gst_no = "29ABCDE1234F1Z5", location_address_1 = "14 MG Road", location_state_name = "Karnataka", location_state_code = 29, location_pin = 560038,
                party_name = "Mehta Fabrics", party_gst_no = "07PQRST5678K1ZQ", party_address_1 = "221 Chandni Chowk", party_state_name = "Delhi", party_state_code = 7, party_pin = 110006, place_of_supply_state_code = 7,
                bill_amount = 2950, cur_bill_amount = 2950,
                detail = new List<EInvoiceDataDetailInput> { Line("Cotton Shirt (L) #1*", "6205", 3, 1000, 180), Line("Denim Jeans", "6203", 2, 1500, 270) }
            };
        }

        /// <summary>
        /// Fails the test whenever GetEInvoice sets error text, so a test that expects refusals
        /// sees them only as dtResult rows.
        /// </summary>
        private List<UploadMain> Run(ProjectMode mode, params EInvoiceDataInput[] vouchers)
        {
            string error;
            List<UploadMain> result = GetEInvoice(vouchers.ToList(), dtResult, mode, out error);
            Assert.Equal("", error);
            return result;
        }

        [Fact]
        public void ACleanDomesticVoucherBuildsItsUploadRecord()
        {
            UploadMain upload = Run(ProjectMode.GST, Voucher("INV-001")).Single();

            // Dates are written day/month/year, so 5 March 2026 gives 05/03/2026.
            Assert.Equal("05/03/2026", upload.DocDtls.Dt);
            Assert.Equal("INV", upload.DocDtls.Typ);
            Assert.Equal("B2B", upload.TranDtls.SupTyp);
            // State codes become two-digit text, so Delhi's 7 is expected as 07 for both the state
            // and the place of supply.
            Assert.Equal("29", upload.SellerDtls.Stcd);
            Assert.Equal(new[] { "07", "07" }, new[] { upload.BuyerDtls.Stcd, upload.BuyerDtls.Pos });
            Assert.Equal(new[] { "1", "2" }, upload.ItemList.Select(i => i.SlNo));
            // The # and * of "Cotton Shirt (L) #1*" are dropped while the parentheses stay. The
            // unit name is upper-cased.
            Assert.Equal("Cotton Shirt (L) 1", upload.ItemList[0].PrdDesc);
            Assert.Equal("PCS", upload.ItemList[0].Unit);
            Assert.Equal(333.333m, upload.ItemList[0].UnitPrice);
            // Item value is taxable plus IGST: 1000 + 180 = 1180. The totals on the next line sum
            // the lines to 2500 + 450 = 2950.
            Assert.Equal(new[] { 1180m, 1770m }, upload.ItemList.Select(i => i.TotItemVal));
            Assert.Equal(new[] { 2500m, 450m, 2950m }, new[] { upload.ValDtls.AssVal, upload.ValDtls.IgstVal, upload.ValDtls.TotInvVal });
            Assert.Null(upload.DispDtls);
            Assert.Null(upload.EwbDtls.TransMode);
            Assert.Empty(dtResult.Rows);
        }

        [Fact]
        public void DatesKeepTheirSlashesUnderACultureWithAnotherSeparator()
        {
            // de-DE uses dots in dates, so this shows the separator does not follow the current
            // culture. The finally block gives the thread back its culture for later tests.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("05/03/2026", Run(ProjectMode.GST, Voucher("INV-007")).Single().DocDtls.Dt);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void FaultyVouchersGoToTheResultTableAndNotToTheList()
        {
            // Three vouchers that should be refused sit around one good one: one unapproved, one
            // already holding an IRN, and one whose bill number starts with a slash.
            EInvoiceDataInput notApproved = Voucher("INV-002");
            notApproved.approved = false;
            EInvoiceDataInput alreadyGiven = Voucher("INV-003");
            alreadyGiven.irn = "a1b2c3";
            EInvoiceDataInput badBillNo = Voucher("/INV-004");

            List<UploadMain> result = Run(ProjectMode.GST, notApproved, Voucher("INV-001"), alreadyGiven, badBillNo);

            Assert.Equal("INV-001", result.Single().DocDtls.No);
            // Refusals keep input order, and each response starts with its reason. The IRN already
            // given is copied into the irn column.
            Assert.Equal(new[] { "INV-002", "INV-003", "/INV-004" }, dtResult.Rows.Cast<DataRow>().Select(r => (string)r["bill_no"]));
            Assert.StartsWith("Voucher Not approved", (string)dtResult.Rows[0]["response"]);
            Assert.StartsWith("EInvoice No. Already Generated", (string)dtResult.Rows[1]["response"]);
            Assert.Equal("a1b2c3", dtResult.Rows[1]["irn"]);
            Assert.StartsWith("Bill No start with Invalid character", (string)dtResult.Rows[2]["response"]);
        }

        [Fact]
        public void AnExportVoucherGoesToAnUnregisteredBuyerOutsideIndia()
        {
            // An export with no party GSTIN gets buyer URP, with state and place of supply 96 and
            // pin 999999. These replace the voucher's 7 and 110006.
            EInvoiceDataInput export = Voucher("EXP-001");
            export.export_case = true;
            export.supply_type = SupplyType.EXPWOP;
            export.party_gst_no = null;

            UploadMain upload = Run(ProjectMode.GST, export).Single();

            Assert.Equal(new[] { "URP", "96", "96" }, new[] { upload.BuyerDtls.Gstin, upload.BuyerDtls.Pos, upload.BuyerDtls.Stcd });
            Assert.Equal(999999, upload.BuyerDtls.Pin);
            Assert.Equal("N", upload.ExpDtls.RefClm);
        }

        [Fact]
        public void ReverseChargeWithNoTaxRecordedSplitsTheTaxByState()
        {
            // The seller is in state 29 for all three reverse-charge vouchers. IGST is cleared on
            // every line, so the tax has to be worked out from the rate.
            EInvoiceDataInput otherState = Voucher("RCM-001");
            EInvoiceDataInput sameState = Voucher("RCM-002");
            sameState.place_of_supply_state_code = 29;
            EInvoiceDataInput partyInSameState = Voucher("RCM-003");
            // A place of supply of 0 gives none, and the test expects the party's state 29 to be
            // used instead.
            partyInSameState.place_of_supply_state_code = 0;
            partyInSameState.party_state_code = 29;
            foreach (EInvoiceDataInput voucher in new[] { otherState, sameState, partyInSameState })
            {
                voucher.rcm_applicable = true;
                voucher.detail.ForEach(d => d.igst_tax_amount = 0);
            }

            List<UploadMain> result = Run(ProjectMode.GST, otherState, sameState, partyInSameState);

            Assert.Equal("Y", result[0].TranDtls.RegRev);
            // 18 percent of 1000 is 180. It is all IGST when supply goes to state 7, and it splits
            // 90 + 90 as CGST and SGST when supply stays in 29.
            Assert.Equal(new[] { 180m, 0m, 0m }, new[] { result[0].ItemList[0].IgstAmt, result[0].ItemList[0].CgstAmt, result[0].ItemList[0].SgstAmt });
            Assert.Equal(new[] { 0m, 90m, 90m }, new[] { result[1].ItemList[0].IgstAmt, result[1].ItemList[0].CgstAmt, result[1].ItemList[0].SgstAmt });
            Assert.Equal("29", result[2].BuyerDtls.Pos);
            Assert.Equal(new[] { 0m, 90m, 90m }, new[] { result[2].ItemList[0].IgstAmt, result[2].ItemList[0].CgstAmt, result[2].ItemList[0].SgstAmt });
        }

        [Fact]
        public void ANullSellerGstinGivesNullWithTheErrorMessage()
        {
            EInvoiceDataInput voucher = Voucher("INV-005");
            voucher.location_gst_no = null;
            string error;

            // A missing seller GSTIN does not just refuse one voucher. The whole call gives null
            // and sets the error text, which is why Run is not used here.
            Assert.Null(GetEInvoice(new List<EInvoiceDataInput> { voucher }, dtResult, ProjectMode.GST, out error));
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void TheLineTotalFollowsTheProjectMode()
        {
            EInvoiceDataInput voucher = Voucher("INV-006");
            EInvoiceDataDetailInput line = voucher.detail[0];
            // The first line becomes taxable 900 after a discount of 100, with amount 1100, rate
            // 366.67, cess 10 and a charge of 5 after tax. IGST stays 180.
            line.taxable = 900;
            line.discount_before_tax = 100;
            line.amount = 1100;
            line.rate = 366.67m;
            line.cess_amount = 10;
            line.othchrg_after_tax = 5;

            UploadItemDetail gst = Run(ProjectMode.GST, voucher).Single().ItemList[0];
            UploadItemDetail other = Run(ProjectMode.NonGST, voucher).Single().ItemList[0];

            // In GST mode the total is 900 + 100 = 1000 and the unit price is 1000 / 3 = 333.333.
            // NonGST mode takes the amount 1100 and the rate 366.67 as they are. In both modes the
            // item value is 900 + 180 + 10 + 5 = 1095.
            Assert.Equal(new[] { 1000m, 333.333m, 1095m }, new[] { gst.TotAmt, gst.UnitPrice, gst.TotItemVal });
            Assert.Equal(new[] { 1100m, 366.67m, 1095m }, new[] { other.TotAmt, other.UnitPrice, other.TotItemVal });
        }
    }
}
