/*
 * Turns a batch of vouchers into e-invoice upload objects, one UploadMain for each voucher that
 * passes every check. GetEInvoice takes the input in order and first screens each voucher for
 * approval and for an IRN that is already live. It then fills the header, seller, buyer, dispatch,
 * shipping, export, transport, item and total sections from the voucher's fields, and each rule
 * that fails adds a line to that voucher's message text. A voucher with any message is passed with
 * its bill number, IRN and text to AddEWayResponse together with dtResult, and is left out of the
 * returned list. UploadMain gives the DataContract shape of the payload, and its bill_id is kept
 * outside the serialized members.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Runtime.Serialization;
using static Integration.GSPIntegrationService.TaxPro.EInvoice;
using static Integration.GSPIntegrationService.TaxPro.EWay;

namespace Integration
{
    public static partial class GSPIntegrationService
    {
        public partial class TaxPro
        {
            public partial class EInvoice
            {
                /// <summary>
                /// Returns null when input is null or empty. It also returns null when an exception
                /// escapes while any voucher is being built; then error_message holds the exception
                /// text and vouchers already built are dropped. Otherwise error_message stays
                /// empty, and the list can be empty if every voucher was rejected. project_mode
                /// changes how the transporter name, item amount, unit price and item total are
                /// worked out.
                /// </summary>
                public static List<UploadMain> GetEInvoice(List<EInvoiceDataInput> input, DataTable dtResult, ProjectMode project_mode, out String error_message)
                {
                    error_message = String.Empty;
                    // Collects the problems found for the current voucher as text. The final gate
                    // treats any non-blank text as a rejection of that voucher.
                    String response = String.Empty;
                    try
                    {
                        if (input == null) { return null; }
                        if (input.Count <= 0) { return null; }
                        List<UploadMain> result = new List<UploadMain>();

                        foreach (EInvoiceDataInput document in input)
                        {
                            // Cleared at the start of each voucher, so one voucher's messages
                            // never reach the next voucher's result row.
                            response = String.Empty;
                            // The voucher number is the document number and also the key passed
                            // with every message. If the voucher reaches the document checks, a
                            // null vno throws at StartsWith, and the whole call then returns null.
                            string bill = document.vno;

                            UploadMain upload = new UploadMain();

                            //Header
                            upload.Version = "1.0";
                            // Keeps the voucher id on the upload for the caller. bill_id has no
                            // DataMember attribute, so under DataContract rules it is not part of
                            // the serialized payload.
                            upload.bill_id = document.vid;
                            upload.Irn = document.irn;

                            // An unapproved voucher is reported and skipped before any other field
                            // is read, so none of its data is checked.
                            if (document.approved == false)
                            {
                                response = response + "Voucher Not approved" + Environment.NewLine;
                                AddEWayResponse(dtResult, bill, document.irn, response);
                            }
                            else if (!string.IsNullOrWhiteSpace(document.irn) && document.cancel_dt == IntegrationConvert.DBMinimumDate)
                            {
                                // An IRN whose cancel date still equals the database minimum date
                                // is taken as live, and the voucher is not sent again. Once
                                // cancel_dt holds a real date, the voucher goes through and is
                                // rebuilt with its old Irn still set on the upload.
                                response = response + "EInvoice No. Already Generated" + Environment.NewLine;
                                AddEWayResponse(dtResult, bill, document.irn, response);
                            }
                            else
                            {
                                //TranDtls
                                upload.TranDtls.TaxSch = "GST";
                                // The enum name of supply_type is sent as the supply type text.
                                // The SEZWP value also changes how the invoice total is worked out
                                // near the end.
                                upload.TranDtls.SupTyp = document.supply_type.ToString();
                                // Reverse charge becomes Y or N. A Y here also turns on the tax
                                // calculation for items that have a rate but no tax amounts.
                                upload.TranDtls.RegRev = document.rcm_applicable ? "Y" : "N";
                                // For an e-commerce supply, the party's GSTIN is used as the
                                // operator GSTIN and must be 15 characters if it is given. A blank
                                // value, or any supply that is not e-commerce, ends up null, so
                                // the field is sent empty rather than as an empty string.
                                if (document.e_commerce_supply == true)
                                {
                                    upload.TranDtls.EcmGstin = document.party_gst_no;
                                    if (!string.IsNullOrWhiteSpace(upload.TranDtls.EcmGstin) && upload.TranDtls.EcmGstin.Length != 15)
                                    {
                                        response = response + "ECommPartyGST No. Length should be 15 only" + Environment.NewLine;
                                    }
                                }
                                else
                                {
                                    upload.TranDtls.EcmGstin = "";
                                }
                                if (string.IsNullOrWhiteSpace(upload.TranDtls.EcmGstin))
                                {
                                    upload.TranDtls.EcmGstin = null;
                                }
                                upload.TranDtls.IgstOnIntra = "N";

                                //DocDtls
                                upload.DocDtls.Typ = document.invoice_type.ToString();
                                // A NONE invoice type is sent as an empty string and logged as a
                                // problem, so such a voucher never reaches the result.
                                if (document.invoice_type == InvoiceType.NONE)
                                {
                                    upload.DocDtls.Typ = "";
                                    response = response + "Invalid VType " + document.invoice_type.ToString() + Environment.NewLine;
                                }
                                upload.DocDtls.No = bill;
                                // Both bill number rules only add messages; the number is still
                                // copied unchanged into DocDtls.No. For example,
                                // "ABC/0001/0002/0003" has 18 characters and fails the 16 limit,
                                // and "-12" fails the first-character rule.
                                if (bill.StartsWith("/") || bill.StartsWith("-"))
                                {
                                    response = response + "Bill No start with Invalid character(/, -) " + Environment.NewLine;
                                }
                                if (bill.Length > 16)
                                {
                                    response = response + "Bill No Length should not exceed 16 digits " + Environment.NewLine;
                                }
                                // Any year up to 2000, such as a default DateTime in year 1,
                                // counts as no date, and the field is sent as null. Every date in
                                // this method uses the same cut-off.
                                if (document.vdate.Year <= 2000)
                                {
                                    upload.DocDtls.Dt = null;
                                }
                                else
                                {
                                    // Dates are sent as day/month/year with slashes, whatever the
                                    // culture. For example, 5 March 2021 becomes "05/03/2021".
                                    upload.DocDtls.Dt = document.vdate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                                }

                                //SellerDtls
                                upload.SellerDtls.LglNm = document.location_name;
                                // The location name is used for both the legal and the trade name,
                                // so both fall under the 3 to 100 length rule checked below.
                                upload.SellerDtls.TrdNm = document.location_name;
                                upload.SellerDtls.Gstin = document.location_gst_no;
                                // Carriage returns and line feeds each become a space before
                                // LeftString is applied with 100. For example, "12 Main Rd\r\nZone
                                // B" becomes "12 Main Rd  Zone B" with two spaces. A missing
                                // address becomes an empty string, so the length check below
                                // reports it and does not throw.
                                if (document.location_address_1 != null)
                                {
                                    upload.SellerDtls.Addr1 = IntegrationConvert.LeftString(document.location_address_1.Replace("\r", " ").Replace("\n", " "), 100);
                                }
                                else
                                {
                                    upload.SellerDtls.Addr1 = "";
                                }
                                if (document.location_address_2 != null)
                                {
                                    upload.SellerDtls.Addr2 = IntegrationConvert.LeftString(document.location_address_2.Replace("\r", " ").Replace("\n", " "), 100);
                                }
                                else
                                {
                                    upload.SellerDtls.Addr2 = "";
                                }
                                upload.SellerDtls.Loc = document.location_state_name;
                                upload.SellerDtls.Pin = document.location_pin;
                                // State codes are formatted with at least two digits, so 7 becomes
                                // "07" and 27 stays "27". The zero check below reads this text
                                // back as a number.
                                upload.SellerDtls.Stcd = document.location_state_code.ToString("D2");
                                upload.SellerDtls.Ph = document.location_phone;
                                upload.SellerDtls.Em = document.location_email;
                                // The GSTIN length is read directly. A null location_gst_no throws
                                // here and ends the whole call with a null result.
                                if (upload.SellerDtls.Gstin.Length != 15)
                                {
                                    response = response + "Location GSTIN length should be 15 only " + Environment.NewLine;
                                }
                                if (upload.SellerDtls.LglNm.Length < 3 || upload.SellerDtls.LglNm.Length > 100)
                                {
                                    response = response + "Location Print name length should between 3 to 100 only " + Environment.NewLine;
                                }
                                if (upload.SellerDtls.Addr1.Length < 3 || upload.SellerDtls.Addr1.Length > 100)
                                {
                                    response = response + "Location Address 1 length should between 3 to 100 only " + Environment.NewLine;
                                }
                                if (string.IsNullOrWhiteSpace(upload.SellerDtls.Addr2))
                                {
                                    upload.SellerDtls.Addr2 = null;
                                }
                                if (upload.SellerDtls.Loc.Length < 3 || upload.SellerDtls.Loc.Length > 50)
                                {
                                    response = response + "Location State Name length should between 3 to 50 only " + Environment.NewLine;
                                }
                                // A PIN must be a six-digit number from 100000 to 999999. For
                                // example, 0 and 56001 both fail.
                                if (upload.SellerDtls.Pin < 100000 || upload.SellerDtls.Pin > 999999)
                                {
                                    response = response + "Location Pin is not correct " + Environment.NewLine;
                                }
                                if (IntegrationConvert.ToInt32(upload.SellerDtls.Stcd) == 0)
                                {
                                    response = response + "Location State Code cannot be zero " + Environment.NewLine;
                                }
                                // Phone and email are optional. A blank value is sent as null, and
                                // only a filled value is held to its length range, for example 6
                                // to 12 characters for a phone.
                                if (!string.IsNullOrWhiteSpace(upload.SellerDtls.Ph))
                                {
                                    if (upload.SellerDtls.Ph.Length < 6 || upload.SellerDtls.Ph.Length > 12)
                                    {
                                        response = response + "Location Phone length should between 6 to 12 only " + Environment.NewLine;
                                    }
                                }
                                else
                                {
                                    upload.SellerDtls.Ph = null;
                                }
                                if (!string.IsNullOrWhiteSpace(upload.SellerDtls.Em))
                                {
                                    if (upload.SellerDtls.Em.Length < 6 || upload.SellerDtls.Em.Length > 100)
                                    {
                                        response = response + "Location Email length should between 6 to 100 only " + Environment.NewLine;
                                    }
                                }
                                else
                                {
                                    upload.SellerDtls.Em = null;
                                }

                                //BuyerDtls
                                upload.BuyerDtls.Gstin = document.party_gst_no;
                                // Domestic buyers need a 15-character GSTIN. For exports the GSTIN
                                // is not checked here, and it is replaced with URP in the export
                                // branch below.
                                if (document.export_case == false)
                                {
                                    if (upload.BuyerDtls.Gstin.Length != 15)
                                    {
                                        response = response + "Buyer GSTIN length should be 15 only " + Environment.NewLine;
                                    }
                                }
                                // The party name serves as both legal and trade name, so one
                                // length rule of 3 to 100 covers both.
                                upload.BuyerDtls.LglNm = document.party_name;
                                upload.BuyerDtls.TrdNm = document.party_name;
                                if (upload.BuyerDtls.LglNm.Length < 3 || upload.BuyerDtls.LglNm.Length > 100)
                                {
                                    response = response + "Party name length should between 3 to 100 only " + Environment.NewLine;
                                }
                                upload.BuyerDtls.Addr1 = IntegrationConvert.LeftString(document.party_address_1.Replace("\r", " ").Replace("\n", " "), 100);
                                if (upload.BuyerDtls.Addr1.Length < 3 || upload.BuyerDtls.Addr1.Length > 100)
                                {
                                    response = response + "Party Address length should between 3 to 100 only " + Environment.NewLine;
                                }
                                if (document.party_address_2 == null)
                                {
                                    upload.BuyerDtls.Addr2 = "";
                                }
                                else
                                {
                                    upload.BuyerDtls.Addr2 = IntegrationConvert.LeftString(document.party_address_2.Replace("\r", " ").Replace("\n", " "), 100);
                                }
                                if (string.IsNullOrWhiteSpace(upload.BuyerDtls.Addr2))
                                {
                                    upload.BuyerDtls.Addr2 = null;
                                }

                                upload.BuyerDtls.Ph = document.party_phone;
                                if (!string.IsNullOrWhiteSpace(upload.BuyerDtls.Ph))
                                {
                                    if (upload.BuyerDtls.Ph.Length < 6 || upload.BuyerDtls.Ph.Length > 12)
                                    {
                                        response = response + "Party Phone length should between 6 to 12 only " + Environment.NewLine;
                                    }
                                }
                                else
                                {
                                    upload.BuyerDtls.Ph = null;
                                }
                                upload.BuyerDtls.Em = document.party_email;
                                if (!string.IsNullOrWhiteSpace(upload.BuyerDtls.Em))
                                {
                                    if (upload.BuyerDtls.Em.Length < 6 || upload.BuyerDtls.Em.Length > 100)
                                    {
                                        response = response + "Party Email length should between 6 to 100 only " + Environment.NewLine;
                                    }
                                }
                                else
                                {
                                    upload.BuyerDtls.Em = null;
                                }
                                // The buyer's Loc holds the party state name and has a wider range
                                // of 3 to 100 than the seller's 3 to 50.
                                upload.BuyerDtls.Loc = document.party_state_name;
                                if (upload.BuyerDtls.Loc.Length < 3 || upload.BuyerDtls.Loc.Length > 100)
                                {
                                    response = response + "Party State Name length should between 3 to 100 only " + Environment.NewLine;
                                }
                                if (document.export_case == false)
                                {
                                    // Place of supply uses place_of_supply_state_code and falls
                                    // back to the party's state code when that is zero. After D2
                                    // formatting, any code from 0 to 99 has two characters, so the
                                    // length check fails only for 100 or more or for negative
                                    // codes, such as -5 giving "-05".
                                    if (document.place_of_supply_state_code != 0)
                                    {
                                        upload.BuyerDtls.Pos = document.place_of_supply_state_code.ToString("D2");
                                    }
                                    else
                                    {
                                        upload.BuyerDtls.Pos = document.party_state_code.ToString("D2");
                                    }
                                    if (upload.BuyerDtls.Pos.Length < 1 || upload.BuyerDtls.Pos.Length > 2)
                                    {
                                        response = response + "Destination Code length should between 1 to 2 only " + Environment.NewLine;
                                    }
                                    upload.BuyerDtls.Pin = document.party_pin;
                                    if (upload.BuyerDtls.Pin < 100000 || upload.BuyerDtls.Pin > 999999)
                                    {
                                        response = response + "Party Pin is not correct " + Environment.NewLine;
                                    }
                                    // The buyer state code always comes from the party, even when
                                    // a separate place of supply was used above.
                                    upload.BuyerDtls.Stcd = document.party_state_code.ToString("D2");
                                    if (document.party_state_code == 0)
                                    {
                                        response = response + "Party State Code cannot be zero " + Environment.NewLine;
                                    }
                                }
                                else
                                {
                                    // Exports get fixed buyer values: GSTIN URP, PIN 999999, and
                                    // 96 as both place of supply and state code, and none of the
                                    // domestic PIN or state checks run. Because Pos is 96,
                                    // reverse-charge item tax is later worked out as IGST whenever
                                    // the location state code is not 96.
                                    upload.BuyerDtls.Pin = 999999;
                                    upload.BuyerDtls.Gstin = "URP";
                                    upload.BuyerDtls.Pos = "96";
                                    upload.BuyerDtls.Stcd = "96";
                                }

                                //DispDtls
                                if (string.IsNullOrWhiteSpace(document.dispatch_from_name))
                                {
                                    upload.DispDtls = null;
                                }
                                else
                                {
                                    upload.DispDtls.Nm = document.dispatch_from_name;
                                    upload.DispDtls.Addr1 = IntegrationConvert.LeftString(document.dispatch_from_address_1.Replace("\r", " ").Replace("\n", " "), 100);
                                    upload.DispDtls.Addr2 = null;
                                    upload.DispDtls.Loc = document.dispatch_from_city_name;
                                    upload.DispDtls.Stcd = document.dispatch_from_state_code.ToString("D2");
                                    upload.DispDtls.Pin = document.dispatch_from_pin;
                                }

                                //ShipDtls
                                // The shipping state name decides whether ShipDtls is sent at all.
                                // If it is blank, the whole block is dropped even if other
                                // shipping fields are filled.
                                if (string.IsNullOrWhiteSpace(document.party_shipping_state_name))
                                {
                                    upload.ShipDtls = null;
                                }
                                else
                                {
                                    // For an e-commerce supply with e_comm_party_gst filled, that
                                    // GSTIN replaces the shipping party's own GSTIN.
                                    if (document.e_commerce_supply == true && !string.IsNullOrWhiteSpace(document.e_comm_party_gst))
                                    {
                                        upload.ShipDtls.Gstin = document.e_comm_party_gst;
                                    }
                                    else
                                    {
                                        upload.ShipDtls.Gstin = document.party_shipping_gst_no;
                                    }
                                    upload.ShipDtls.LglNm = document.party_shipping_name;
                                    upload.ShipDtls.TrdNm = document.party_shipping_name;
                                    upload.ShipDtls.Addr1 = IntegrationConvert.LeftString(document.party_shipping_address_1.Replace("\r", " ").Replace("\n", " "), 100);
                                    document.party_shipping_address_2 = IntegrationConvert.ToString(document.party_shipping_address_2);
                                    upload.ShipDtls.Addr2 = IntegrationConvert.LeftString(document.party_shipping_address_2.Replace("\r", " ").Replace("\n", " "), 100);
                                    upload.ShipDtls.Loc = document.party_shipping_state_name;
                                    upload.ShipDtls.Pin = document.party_shipping_pin;
                                    upload.ShipDtls.Stcd = document.party_shipping_state_code.ToString("D2");
                                    if (string.IsNullOrWhiteSpace(upload.ShipDtls.Addr2))
                                    {
                                        upload.ShipDtls.Addr2 = null;
                                    }
                                    // URP is accepted as a shipping GSTIN along with any
                                    // 15-character value. A null GSTIN throws at the Length check
                                    // and ends the whole call.
                                    if (upload.ShipDtls.Gstin.Length != 15 && upload.ShipDtls.Gstin != "URP")
                                    {
                                        response = response + "Shipping GSTIN length should be 15 only " + Environment.NewLine;
                                    }
                                    if (upload.ShipDtls.Loc.Length < 3 || upload.ShipDtls.Loc.Length > 100)
                                    {
                                        response = response + "Shipping Party State Name length should between 3 to 100 only " + Environment.NewLine;
                                    }
                                    if (upload.ShipDtls.Pin < 100000 || upload.ShipDtls.Pin > 999999)
                                    {
                                        response = response + "Shipping Party Pin is not correct " + Environment.NewLine;
                                    }
                                    // The state code text is parsed back to a number, so a
                                    // shipping state code of 0, formatted as "00", is caught here.
                                    if (IntegrationConvert.ToInt32(upload.ShipDtls.Stcd) == 0)
                                    {
                                        response = response + "Shipping Party State Code cannot be zero " + Environment.NewLine;
                                    }
                                }

                                //PayDtls
                                upload.PayDtls = null;

                                //RefDtls
                                upload.RefDtls = null;

                                //ExpDtls
                                if (document.export_case == true)
                                {
                                    // With no shipping bill number, both the number and its date
                                    // are sent as null, whatever date the voucher holds.
                                    if (string.IsNullOrWhiteSpace(IntegrationConvert.ToString(document.export_transporter_doc_no)))
                                    {
                                        upload.ExpDtls.ShipBNo = null;
                                        upload.ExpDtls.ShipBDt = null;
                                    }
                                    else
                                    {
                                        upload.ExpDtls.ShipBNo = document.export_transporter_doc_no;
                                        // An over-long shipping bill number is reported by the final
                                        // check, in the voucher's one result row. The date step that
                                        // follows may set ShipBDt again after it was nulled here.
                                        if (upload.ExpDtls.ShipBNo.Length < 1 || upload.ExpDtls.ShipBNo.Length > 20)
                                        {
                                            response = response + "Shipping Tracking No length should be between 1 to 20 only" + Environment.NewLine;
                                            upload.ExpDtls.ShipBNo = null;
                                            upload.ExpDtls.ShipBDt = null;
                                        }
                                        if (document.export_transporter_doc_date.Year <= 2000)
                                        {
                                            upload.ExpDtls.ShipBDt = null;
                                        }
                                        else
                                        {
                                            upload.ExpDtls.ShipBDt = document.export_transporter_doc_date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                                        }
                                    }

                                    // Port, currency and country are optional, and each is checked
                                    // only when it is filled. For example, port "ABCD1" passes
                                    // with 5 characters, while country "XYZ" fails the
                                    // two-character rule.
                                    upload.ExpDtls.Port = document.port_of_discharge;
                                    if (!string.IsNullOrWhiteSpace(upload.ExpDtls.Port))
                                    {
                                        if (upload.ExpDtls.Port.Length < 2 || upload.ExpDtls.Port.Length > 10)
                                        {
                                            response = response + "Port Of Discharge length should be between 2 to 10 only" + Environment.NewLine;
                                        }
                                    }
                                    // Only a blank port is turned into null. A blank currency or
                                    // country code is sent as it came.
                                    if (string.IsNullOrWhiteSpace(upload.ExpDtls.Port))
                                    {
                                        upload.ExpDtls.Port = null;
                                    }
                                    // For exports, the refund claim is always N and export duty is
                                    // always 0.
                                    upload.ExpDtls.RefClm = "N";
                                    upload.ExpDtls.ForCur = document.currency_code;
                                    if (!string.IsNullOrWhiteSpace(upload.ExpDtls.ForCur))
                                    {
                                        if (upload.ExpDtls.ForCur.Length < 3 || upload.ExpDtls.ForCur.Length > 16)
                                        {
                                            response = response + "Currency Code length should be between 3 to 16 only" + Environment.NewLine;
                                        }
                                    }
                                    upload.ExpDtls.CntCode = document.party_country;
                                    if (!string.IsNullOrWhiteSpace(upload.ExpDtls.CntCode))
                                    {
                                        if (upload.ExpDtls.CntCode.Length != 2)
                                        {
                                            response = response + "Country Code length should be 2 only" + Environment.NewLine;
                                        }
                                    }
                                    upload.ExpDtls.ExpDuty = 0;
                                }
                                else
                                {
                                    // Domestic vouchers send no export block at all.
                                    upload.ExpDtls = null;
                                }

                                //EwbDtls
                                if (!string.IsNullOrWhiteSpace(document.transporter_gstn))
                                {
                                    // With a transporter GSTIN, both its id and its name are sent.
                                    upload.EwbDtls.TransId = document.transporter_gstn;
                                    upload.EwbDtls.TransName = document.transporter_name;
                                }
                                else
                                {
                                    upload.EwbDtls.TransId = null;
                                    upload.EwbDtls.TransName = null;
                                    // Without a transporter GSTIN, the transporter name is still
                                    // sent in GST mode if one was given. In the other mode both
                                    // fields stay null.
                                    if (project_mode == ProjectMode.GST && !string.IsNullOrWhiteSpace(document.transporter_name))
                                    {
                                        upload.EwbDtls.TransName = document.transporter_name;
                                    }
                                }
                                if (document.trans_mode == TransMode.Road)
                                {
                                    // Road transport is mode 1 with vehicle type R. The document
                                    // number and date are filled first and may be cleared just
                                    // below.
                                    upload.EwbDtls.TransMode = "1";
                                    upload.EwbDtls.VehNo = document.vehicle_no;
                                    upload.EwbDtls.VehType = "R";  //Regular

                                    upload.EwbDtls.TransDocNo = document.transporter_doc_no;
                                    if (document.transporter_doc_date.Year <= 2000)
                                    {
                                        upload.EwbDtls.TransDocDt = null;
                                    }
                                    else
                                    {
                                        upload.EwbDtls.TransDocDt = document.transporter_doc_date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                                    }
                                    // A road voucher without a vehicle number sends no vehicle,
                                    // document or mode fields, even if a transporter document
                                    // number was given.
                                    if (string.IsNullOrWhiteSpace(upload.EwbDtls.VehNo))
                                    {
                                        upload.EwbDtls.VehNo = null;
                                        upload.EwbDtls.VehType = null;
                                        upload.EwbDtls.TransDocNo = null;
                                        upload.EwbDtls.TransDocDt = null;
                                        upload.EwbDtls.TransMode = null;
                                    }
                                }
                                else
                                {
                                    // Modes other than road never send vehicle fields, but they
                                    // keep the transporter document number and date. Air maps to
                                    // 3, Rail to 2 and Ship to 4. Any other trans_mode value
                                    // leaves TransMode unassigned in this branch.
                                    upload.EwbDtls.VehNo = null;
                                    upload.EwbDtls.VehType = null;
                                    upload.EwbDtls.TransDocNo = document.transporter_doc_no;
                                    if (document.transporter_doc_date.Year <= 2000)
                                    {
                                        upload.EwbDtls.TransDocDt = null;
                                    }
                                    else
                                    {
                                        upload.EwbDtls.TransDocDt = document.transporter_doc_date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                                    }
                                    if (document.trans_mode == TransMode.Air)
                                    {
                                        upload.EwbDtls.TransMode = "3";
                                    }
                                    else if (document.trans_mode == TransMode.Rail)
                                    {
                                        upload.EwbDtls.TransMode = "2";
                                    }
                                    else if (document.trans_mode == TransMode.Ship)
                                    {
                                        upload.EwbDtls.TransMode = "4";
                                    }
                                }
                                // Distance is copied as it is, whatever the mode. The
                                // blank-to-null steps after it mainly matter for the non-road
                                // path, where the document number was not cleaned yet.
                                upload.EwbDtls.Distance = document.distance;
                                if (string.IsNullOrWhiteSpace(upload.EwbDtls.VehNo))
                                {
                                    upload.EwbDtls.VehNo = null;
                                }
                                if (string.IsNullOrWhiteSpace(upload.EwbDtls.TransDocNo))
                                {
                                    upload.EwbDtls.TransDocNo = null;
                                }
                                if (string.IsNullOrWhiteSpace(upload.EwbDtls.TransDocDt))
                                {
                                    upload.EwbDtls.TransDocDt = null;
                                }

                                //ItemList
                                int slno = 0;
                                // Items are numbered from 1 in input order. slno goes up only
                                // after an item is added, so SlNo runs 1, 2, 3 with no gaps. A
                                // null detail list throws and ends the whole call.
                                foreach (EInvoice.EInvoiceDataDetailInput det in document.detail)
                                {
                                    UploadItemDetail item = new UploadItemDetail();
                                    item.SlNo = (slno + 1).ToString();
                                    // RemoveSpecialCharacter runs before the 3 to 300 check, so
                                    // the length rule applies to the cleaned text and not to the
                                    // raw description.
                                    item.PrdDesc = RemoveSpecialCharacter(det.item_description);
                                    if (item.PrdDesc.Length < 3 || item.PrdDesc.Length > 300)
                                    {
                                        response += "Detail: Item Description Length should be between 3 to 300 only";
                                    }
                                    if (det.is_service_item == true)
                                    {
                                        item.IsServc = "Y";
                                    }
                                    else
                                    {
                                        item.IsServc = "N";
                                    }
                                    // HSN code, barcode and unit name are read for their lengths
                                    // right away. A null in any of them throws and ends the whole
                                    // call.
                                    item.HsnCd = det.hsn_code;
                                    if (item.HsnCd.Length < 4 || item.HsnCd.Length > 8)
                                    {
                                        response += "Detail: HSN Code Length should be between 3 to 8 only";
                                    }
                                    item.Barcde = det.barcode;
                                    if (item.Barcde.Length < 3 || item.Barcde.Length > 30)
                                    {
                                        response += "Detail: Item Code Length should be between 3 to 30 only";
                                    }
                                    // Quantities keep three decimals. For example, 2.3456 becomes
                                    // 2.346. Math.Round rounds halves to the even digit by default
                                    // here, so 0.125 at two places gives 0.12.
                                    item.Qty = Math.Round(det.qty, 3);
                                    item.FreeQty = Math.Round(det.free_qty, 3);
                                    // The unit name is made upper case before its 3 to 8 check.
                                    // For example, "nos" is sent as "NOS" and passes.
                                    item.Unit = det.unit_name.ToUpper();
                                    if (item.Unit.Length < 3 || item.Unit.Length > 8)
                                    {
                                        response += "Detail: Unit Length should be between 3 to 8 only";
                                    }
                                    // In GST mode the gross amount adds the before-tax charge and
                                    // discount back to taxable. For example, taxable 900 with
                                    // discount 100 gives TotAmt 1000. In the other mode, inclusive
                                    // vouchers use taxable alone, and other vouchers use amount
                                    // plus the before-tax charge.
                                    if (project_mode == ProjectMode.GST)
                                    {
                                        item.TotAmt = det.taxable;
                                        item.TotAmt += det.othchrg_before_tax;
                                        item.TotAmt += det.discount_before_tax;
                                    }
                                    else
                                    {
                                        if (document.inclusive_case == true)
                                        {
                                            item.TotAmt = Math.Round(det.taxable, 2);
                                        }
                                        else
                                        {
                                            item.TotAmt = Math.Round(det.amount, 2);
                                            item.TotAmt += det.othchrg_before_tax;
                                        }
                                    }
                                    item.TotAmt = Math.Round(item.TotAmt, 2);
                                    // In GST mode, or when a before-tax charge exists, the unit
                                    // price is derived from the gross amount. For example, TotAmt
                                    // 1000 over qty 4 gives 250.000. A zero quantity falls back to
                                    // the entered rate, and so does every other case.
                                    if (project_mode == ProjectMode.GST || det.othchrg_before_tax != 0)
                                    {
                                        if (item.Qty != 0)
                                        {
                                            item.UnitPrice = Math.Round(item.TotAmt / item.Qty, 3);
                                        }
                                        else
                                        {
                                            item.UnitPrice = Math.Round(det.rate, 3);
                                        }
                                    }
                                    else
                                    {
                                        item.UnitPrice = Math.Round(det.rate, 3);
                                    }
                                    // Inclusive vouchers report no item discount, because the
                                    // gross amount was already taken from taxable. Other vouchers
                                    // send the before-tax discount.
                                    if (document.inclusive_case == true)
                                    {
                                        item.Discount = 0;
                                    }
                                    else
                                    {
                                        item.Discount = Math.Round(det.discount_before_tax, 2);
                                    }
                                    // After-tax charges go on the item's OthChrg. PreTaxVal is
                                    // always 0. AssAmt is the rounded taxable value, and it also
                                    // feeds the invoice AssVal total.
                                    item.OthChrg = Math.Round(det.othchrg_after_tax, 2);
                                    item.PreTaxVal = 0;
                                    item.AssAmt = Math.Round(det.taxable, 2);
                                    item.GstRt = Math.Round(det.tax_rate, 2);
                                    item.CgstAmt = Math.Round(det.cgst_tax_amount, 2);
                                    item.SgstAmt = Math.Round(det.sgst_tax_amount, 2);
                                    item.IgstAmt = Math.Round(det.igst_tax_amount, 2);
                                    // Under reverse charge, when no tax amount was recorded but
                                    // the rate is not zero, the tax is worked out here. A place of
                                    // supply (Pos) in another state gives IGST, and the same state
                                    // splits the tax into CGST and SGST. For example, taxable 1000
                                    // at 18% gives IGST 180.00, or CGST 90.00 plus SGST 90.00.
                                    if (document.rcm_applicable == true && item.IgstAmt == 0 && item.SgstAmt == 0 && item.CgstAmt == 0 && det.tax_rate != 0)
                                    {
                                        // Compares the numeric place of supply with the seller's
                                        // state code to choose between IGST and the CGST plus SGST
                                        // split.
                                        if (IntegrationConvert.ToInt32(upload.BuyerDtls.Pos) != document.location_state_code)
                                        {
                                            item.IgstAmt = Math.Round(det.taxable * det.tax_rate / 100, 2);
                                        }
                                        else
                                        {
                                            item.CgstAmt = Math.Round(det.taxable * det.tax_rate / 200, 2);
                                            item.SgstAmt = Math.Round(det.taxable * det.tax_rate / 200, 2);
                                        }
                                    }
                                    // Since && binds tighter than ||, cess counts as non-ad
                                    // valorem when the rate is 0 but an amount exists, or when qty
                                    // times rate matches the amount after rounding. For example,
                                    // qty 10 at rate 2 with amount 20 gives 20 = 20, so
                                    // CesNonAdvlAmt is 20. For qty 3 at rate 5 with amount 50, 15
                                    // is not 50, so CesRt 5 and CesAmt 50 are sent. A rate and
                                    // amount of 0 also match, which sets CesNonAdvlAmt to 0.
                                    if (det.cess_rate == 0 && det.cess_amount != 0 || (Math.Round(det.qty * det.cess_rate, 0)) == Math.Round(det.cess_amount, 0))
                                    {
                                        item.CesNonAdvlAmt = Math.Round(det.cess_amount, 2);
                                    }
                                    else
                                    {
                                        item.CesRt = Math.Round(det.cess_rate, 2);
                                        item.CesAmt = Math.Round(det.cess_amount, 2);
                                    }
                                    // State cess is never sent from this data. All three state
                                    // cess fields are always zero.
                                    item.StateCesRt = 0;
                                    item.StateCesAmt = 0;
                                    item.StateCesNonAdvlAmt = 0;
                                    // In GST mode, export lines total taxable plus tax_amount, and
                                    // domestic lines total taxable plus the three GST parts, cess
                                    // and after-tax charges. In the other mode, export lines total
                                    // taxable only, and domestic lines add tax, cess and after-tax
                                    // charges.
                                    if (project_mode == ProjectMode.GST)
                                    {
                                        if (document.export_case == true)
                                        {
                                            item.TotItemVal = Math.Round(det.taxable + det.tax_amount, 2);
                                        }
                                        else
                                        {
                                            // For example, taxable 1000 with CGST 90, SGST 90,
                                            // IGST 0, cess 10 and an after-tax charge of 5 gives
                                            // 1195.00. These totals use the input tax fields, so
                                            // tax worked out above under reverse charge is not
                                            // part of TotItemVal.
                                            item.TotItemVal = Math.Round(det.taxable + det.cgst_tax_amount + det.sgst_tax_amount + det.igst_tax_amount + det.cess_amount + det.othchrg_after_tax, 2);
                                        }

                                    }
                                    else
                                    {
                                        if (document.export_case == true)
                                        {
                                            item.TotItemVal = Math.Round(det.taxable, 2);
                                        }
                                        else
                                        {
                                            item.TotItemVal = Math.Round(det.taxable + det.tax_amount + det.cess_amount + det.othchrg_after_tax, 2);
                                        }
                                    }

                                    item.OrdLineRef = det.order_no;
                                    // The order reference is optional and a blank value becomes
                                    // null. The 1 to 50 rule applies only to a filled value.
                                    if (string.IsNullOrWhiteSpace(item.OrdLineRef))
                                    {
                                        item.OrdLineRef = null;
                                    }
                                    else if (item.OrdLineRef.Length < 1 || item.OrdLineRef.Length > 50)
                                    {
                                        response += "Detail: OrdLineRef Length should be between 1 to 50 only";
                                    }
                                    // A batch block is sent only when a batch number exists. The
                                    // expiry date fills both the expiry and the warranty date, and
                                    // a year up to 2000 leaves both null.
                                    if (string.IsNullOrWhiteSpace(det.batch_no))
                                    {
                                        item.BchDtls = null;
                                    }
                                    else
                                    {
                                        item.BchDtls.Nm = det.batch_no;
                                        if (det.batch_expiry_date.Year <= 2000)
                                        {
                                            item.BchDtls.ExpDt = null;
                                            item.BchDtls.WrDt = null;
                                        }
                                        else
                                        {
                                            item.BchDtls.ExpDt = det.batch_expiry_date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                                            item.BchDtls.WrDt = det.batch_expiry_date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                                        }
                                    }

                                    // Attribute details are never sent. The finished item is added
                                    // to the upload before the counter moves on.
                                    item.AttribDtls = null;
                                    upload.ItemList.Add(item);

                                    slno = slno + 1;
                                }

                                //ValDtls
                                upload.ValDtls.CgstVal = 0;
                                upload.ValDtls.SgstVal = 0;
                                upload.ValDtls.IgstVal = 0;
                                upload.ValDtls.CesVal = 0;
                                upload.ValDtls.StCesVal = 0;
                                upload.ValDtls.TotInvVal = 0;
                                upload.ValDtls.AssVal = 0;
                                upload.ValDtls.Discount = 0;
                                upload.ValDtls.OthChrg = 0;
                                // Invoice totals are built from the item list by adding each
                                // item's rounded amounts. They are rounded again below so that
                                // sums of many items stay at two places. Discount and OthChrg come
                                // from voucher-level fields, not from the items.
                                foreach (UploadItemDetail item in upload.ItemList)
                                {
                                    upload.ValDtls.AssVal += Math.Round(item.AssAmt, 2);
                                    upload.ValDtls.CgstVal += Math.Round(item.CgstAmt, 2);
                                    upload.ValDtls.SgstVal += Math.Round(item.SgstAmt, 2);
                                    upload.ValDtls.IgstVal += Math.Round(item.IgstAmt, 2);
                                    // Each item's ad valorem and non-ad valorem cess are added
                                    // into one cess total. The state cess parts add nothing, since
                                    // they were set to zero above.
                                    upload.ValDtls.CesVal += Math.Round(item.CesAmt + item.CesNonAdvlAmt + item.StateCesAmt + item.StateCesNonAdvlAmt, 2);
                                }

                                if (document.supply_type == SupplyType.SEZWP)
                                {
                                    // For SEZWP supplies the invoice total adds the IGST total to
                                    // bill_amount, and the same value is used as the foreign
                                    // currency total. For example, bill 1000 with IGST 180 gives
                                    // 1180.00. Other supplies take bill_amount and cur_bill_amount
                                    // as they are.
                                    upload.ValDtls.TotInvVal = Math.Round(document.bill_amount + upload.ValDtls.IgstVal, 2);
                                    upload.ValDtls.TotInvValFc = upload.ValDtls.TotInvVal;
                                }
                                else
                                {
                                    upload.ValDtls.TotInvVal = Math.Round(document.bill_amount, 2);
                                    upload.ValDtls.TotInvValFc = Math.Round(document.cur_bill_amount, 2);
                                }
                                // A zero invoice total rejects the voucher. A negative total is
                                // not caught by this check.
                                if (upload.ValDtls.TotInvVal == 0)
                                {
                                    response += "Bill Amount cannot be zero" + Environment.NewLine;
                                }
                                upload.ValDtls.AssVal = Math.Round(upload.ValDtls.AssVal, 2);
                                upload.ValDtls.CgstVal = Math.Round(upload.ValDtls.CgstVal, 2);
                                upload.ValDtls.SgstVal = Math.Round(upload.ValDtls.SgstVal, 2);
                                upload.ValDtls.IgstVal = Math.Round(upload.ValDtls.IgstVal, 2);
                                upload.ValDtls.CesVal = Math.Round(upload.ValDtls.CesVal, 2);
                                // The voucher discount is always sent as a positive value. For
                                // example, -25.5 becomes 25.50.
                                upload.ValDtls.Discount = Math.Round(Math.Abs(document.discount_after_tax), 2);
                                upload.ValDtls.OthChrg = Math.Round(document.othchrg_after_tax, 2);
                                // An assessable total of zero rejects the voucher. This happens
                                // with no items or with all taxable values at zero.
                                if (upload.ValDtls.AssVal == 0)
                                {
                                    response += "Ass. Value cannot be zero" + Environment.NewLine;
                                }
                                // Round-off is copied from the voucher. It is not worked out from
                                // the totals here.
                                upload.ValDtls.RndOffAmt = Math.Round(document.round_off, 2);
                                // Any collected message rejects the whole voucher, even a single
                                // problem on one item. The upload built so far is thrown away, and
                                // only vouchers with an empty response are returned.
                                if (!string.IsNullOrWhiteSpace(response))
                                {
                                    AddEWayResponse(dtResult, bill, document.irn, response);
                                    continue;
                                }
                                result.Add(upload);
                            }
                        }
                        // The list keeps input order among accepted vouchers. Vouchers that are
                        // skipped or rejected appear only in dtResult.
                        return result;
                    }
                    catch (Exception exc)
                    {
                        // Only the exception message is kept. Nothing is added to dtResult for the
                        // voucher that failed, and results built earlier are lost with the null
                        // return.
                        error_message = exc.Message;
                        return null;
                    }
                }

                [DataContract]
                public partial class UploadMain
                {
                    /// <summary>
                    /// Carries the voucher id back to the caller alongside the payload. It has no
                    /// DataMember attribute, so it stays out of the serialized contract.
                    /// </summary>
                    public string bill_id;

                    [DataMember(Order = 1)]
                    public string Version;

                    /// <summary>
                    /// Set from the voucher's IRN on every upload. It has no Order, unlike most
                    /// members here.
                    /// </summary>
                    [DataMember(IsRequired = false)]
                    public string Irn;

                    [DataMember(Order = 3)]
                    public UploadTranDtls TranDtls;

                    [DataMember(Order = 4)]
                    public UploadDocDtls DocDtls;

                    /// <summary>
                    /// Null for domestic vouchers. For exports it holds the shipping bill, port,
                    /// currency and country details.
                    /// </summary>
                    [DataMember(Order = 5, IsRequired = false)]
                    public UploadExpDtls ExpDtls;

                    [DataMember(Order = 6)]
                    public UploadSellerDtls SellerDtls;

                    [DataMember(Order = 7)]
                    public UploadBuyerDtls BuyerDtls;

                    /// <summary>
                    /// Null unless the voucher has a dispatch name.
                    /// </summary>
                    [DataMember(Order = 8, IsRequired = false)]
                    public UploadDispatchDtls DispDtls;

                    /// <summary>
                    /// Null unless the voucher has a shipping state name.
                    /// </summary>
                    [DataMember(Order = 9, IsRequired = false)]
                    public UploadShipDtls ShipDtls;

                    [DataMember(Order = 10)]
                    public UploadValDtls ValDtls;

                    /// <summary>
                    /// GetEInvoice always sets PayDtls to null.
                    /// </summary>
                    [DataMember(Order = 11, IsRequired = false)]
                    public UploadPayDtls PayDtls;

                    /// <summary>
                    /// GetEInvoice always sets RefDtls to null.
                    /// </summary>
                    [DataMember(Order = 12, IsRequired = false)]
                    public UploadRefDtls RefDtls;

                    /// <summary>
                    /// Items in input order, numbered from 1. The invoice totals are summed from
                    /// this list.
                    /// </summary>
                    [DataMember(Order = 14)]
                    public List<UploadItemDetail> ItemList;

                    /// <summary>
                    /// GetEInvoice never sets this block to null. Its fields may all be null when
                    /// no transporter or vehicle data was given.
                    /// </summary>
                    [DataMember(IsRequired = false)]
                    public UploadEwbDtls EwbDtls;

                    [DataMember(IsRequired = false)]
                    public List<UploadRefAddlDocDtls> AddlDocDtls;
                }
            }
        }
    }
}
