/*
 * Holds the types a voucher passes through on its way to an e-invoice upload, along with two small
 * helpers. Vouchers arrive as EInvoiceDataInput records, each with its lines in detail, read from
 * JSON whose keys are the field names. GetEInvoice takes a list of these, a result table and a
 * ProjectMode, and gives back UploadMain records made of the Upload* blocks. Per-bill outcomes are
 * added to the caller's three-column table through AddEWayResponse. RemoveSpecialCharacter cuts
 * text down to the characters it keeps.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Integration
{
    public static partial class GSPIntegrationService
    {
        public partial class TaxPro
        {
            /// <summary>
            /// The text without the characters the e-invoice text fields refuse: letters, digits,
            /// spaces and . , - / ( ) &amp; stay.
            /// </summary>
            public static string RemoveSpecialCharacter(string value)
            {
                // IntegrationConvert.ToString runs first. Regex.Replace then drops every character
                // outside the class, including tabs, line breaks and accented letters; the hyphen
                // is escaped so it stands for itself rather than a range. For example "M/s A&B
                // #12, Pune" followed by a newline becomes "M/s A&B 12, Pune". Spaces are not
                // collapsed, so "A # B" becomes "A  B" with two spaces.
                return Regex.Replace(IntegrationConvert.ToString(value), @"[^A-Za-z0-9 .,\-/()&]", "");
            }

            public partial class EWay
            {
                /// <summary>
                /// None leaves the mode unset.
                /// </summary>
                public enum TransMode
                {
                    /// <summary>
                    /// None is the zero member, so a TransMode field that is never set, such as a
                    /// trans_mode key missing from the input JSON, holds None. The later members
                    /// take 1 (Road) to 4 (Ship) in order, so inserting a member renumbers the ones
                    /// after it for any input that gives the mode as a number.
                    /// </summary>
                    None,
                    Road,
                    Rail,
                    Air,
                    Ship
                }

                /// <summary>
                /// Adds one row to the caller's table, whose columns are bill_no, irn and response.
                /// </summary>
                public static void AddEWayResponse(DataTable dtResult, string bill_no, string irn, string response)
                {
                    // NewRow takes the table's columns, but the row is not in the table until
                    // Rows.Add. Each column indexer below throws ArgumentException if the table
                    // has no column of that name, and in that case no row is added.
                    DataRow row = dtResult.NewRow();
                    row["bill_no"] = bill_no;
                    // The cast to object lets ?? pair a string with DBNull.Value, so a null irn is
                    // stored as DBNull, which prints as empty text.
                    row["irn"] = (object)irn ?? DBNull.Value;
                    row["response"] = response;
                    // Rows are appended, so the table keeps the order of the calls; nothing here
                    // stops a second row for the same bill_no.
                    dtResult.Rows.Add(row);
                }
            }

            public partial class EInvoice
            {
                /// <summary>
                /// The member name is sent as SupTyp.
                /// </summary>
                public enum SupplyType
                {
                    /// <summary>
                    /// B2B is the zero member, so it is the value of a supply_type that the input
                    /// leaves out.
                    /// </summary>
                    B2B,
                    SEZWP,
                    SEZWOP,
                    EXPWP,
                    EXPWOP,
                    DEXP
                }

                /// <summary>
                /// The member name is sent as Typ; NONE is refused.
                /// </summary>
                public enum InvoiceType
                {
                    /// <summary>
                    /// NONE is the zero member, so a voucher whose JSON leaves out invoice_type
                    /// carries NONE.
                    /// </summary>
                    NONE,
                    INV,
                    CRN,
                    DBN
                }

                public enum ProjectMode
                {
                    /// <summary>
                    /// GST is the zero member and so the default. Program turns the name given on
                    /// its command line into a member with Enum.Parse.
                    /// </summary>
                    GST,
                    NonGST
                }

                /// <summary>
                /// One voucher as GetEInvoice reads it.
                /// </summary>
                [DataContract]
                public class EInvoiceDataInput
                {
                    /// <summary>
                    /// The class is a [DataContract], so Json.NET maps only the [DataMember]
                    /// fields, each under its own name since no Name is given. A key missing from
                    /// the JSON leaves its field at the default: null, 0, false or
                    /// DateTime.MinValue.
                    /// </summary>
                    [DataMember]
                    public string vid;
                    [DataMember]
                    public string vno;
                    [DataMember]
                    public DateTime vdate;
                    [DataMember]
                    public string irn;
                    /// <summary>
                    /// vdate, cancel_dt and the other dates here are DateTime values, so an absent
                    /// one reads as DateTime.MinValue, not null.
                    /// </summary>
                    [DataMember]
                    public DateTime cancel_dt;
                    [DataMember]
                    public bool approved;
                    /// <summary>
                    /// Json.NET accepts supply_type and invoice_type either as a member name such
                    /// as "B2B" or as the member's number; a name or number that is no member makes
                    /// deserialization throw.
                    /// </summary>
                    [DataMember]
                    public SupplyType supply_type;
                    [DataMember]
                    public InvoiceType invoice_type;
                    /// <summary>
                    /// rcm_applicable and the other flags are bool, so a missing flag reads as
                    /// false.
                    /// </summary>
                    [DataMember]
                    public bool rcm_applicable;
                    [DataMember]
                    public bool e_commerce_supply;
                    [DataMember]
                    public string e_comm_party_gst;
                    [DataMember]
                    public bool export_case;
                    [DataMember]
                    public bool inclusive_case;
                    [DataMember]
                    public string location_name;
                    [DataMember]
                    public string location_gst_no;
                    [DataMember]
                    public string location_address_1;
                    [DataMember]
                    public string location_address_2;
                    [DataMember]
                    public string location_state_name;
                    /// <summary>
                    /// State codes and pins are int, so a missing one reads as 0 and a code with a
                    /// leading zero is held without it.
                    /// </summary>
                    [DataMember]
                    public int location_state_code;
                    [DataMember]
                    public int location_pin;
                    [DataMember]
                    public string location_phone;
                    [DataMember]
                    public string location_email;
                    [DataMember]
                    public string party_name;
                    [DataMember]
                    public string party_gst_no;
                    [DataMember]
                    public string party_address_1;
                    [DataMember]
                    public string party_address_2;
                    [DataMember]
                    public string party_state_name;
                    [DataMember]
                    public int party_state_code;
                    [DataMember]
                    public int party_pin;
                    [DataMember]
                    public string party_phone;
                    [DataMember]
                    public string party_email;
                    [DataMember]
                    public string party_country;
                    /// <summary>
                    /// place_of_supply_state_code is a number here, while the buyer block's Pos
                    /// below is text.
                    /// </summary>
                    [DataMember]
                    public int place_of_supply_state_code;
                    [DataMember]
                    public string dispatch_from_name;
                    [DataMember]
                    public string dispatch_from_address_1;
                    [DataMember]
                    public string dispatch_from_city_name;
                    [DataMember]
                    public int dispatch_from_state_code;
                    [DataMember]
                    public int dispatch_from_pin;
                    [DataMember]
                    public string party_shipping_name;
                    [DataMember]
                    public string party_shipping_gst_no;
                    [DataMember]
                    public string party_shipping_address_1;
                    [DataMember]
                    public string party_shipping_address_2;
                    [DataMember]
                    public string party_shipping_state_name;
                    [DataMember]
                    public int party_shipping_state_code;
                    [DataMember]
                    public int party_shipping_pin;
                    [DataMember]
                    public string export_transporter_doc_no;
                    [DataMember]
                    public DateTime export_transporter_doc_date;
                    [DataMember]
                    public string port_of_discharge;
                    [DataMember]
                    public string currency_code;
                    [DataMember]
                    public string transporter_gstn;
                    [DataMember]
                    public string transporter_name;
                    /// <summary>
                    /// trans_mode is typed with EWay.TransMode, so the name-or-number rule and the
                    /// None default of that enum apply to it.
                    /// </summary>
                    [DataMember]
                    public EWay.TransMode trans_mode;
                    [DataMember]
                    public string vehicle_no;
                    [DataMember]
                    public string transporter_doc_no;
                    [DataMember]
                    public DateTime transporter_doc_date;
                    /// <summary>
                    /// distance is a whole number; a fractional value in the JSON does not fit an
                    /// int field.
                    /// </summary>
                    [DataMember]
                    public int distance;
                    /// <summary>
                    /// Amounts are decimal, so values keep their decimal digits as read; for
                    /// example 0.1 plus 0.2 gives exactly 0.3.
                    /// </summary>
                    [DataMember]
                    public decimal bill_amount;
                    [DataMember]
                    public decimal cur_bill_amount;
                    [DataMember]
                    public decimal discount_after_tax;
                    [DataMember]
                    public decimal othchrg_after_tax;
                    [DataMember]
                    public decimal round_off;
                    /// <summary>
                    /// detail is null when the JSON has no detail key and empty when it holds [];
                    /// each element becomes one EInvoiceDataDetailInput.
                    /// </summary>
                    [DataMember]
                    public List<EInvoiceDataDetailInput> detail;
                }

                /// <summary>
                /// One line of a voucher.
                /// </summary>
                [DataContract]
                public class EInvoiceDataDetailInput
                {
                    [DataMember]
                    public string item_description;
                    /// <summary>
                    /// is_service_item is a bool, while the item block's IsServc is text.
                    /// </summary>
                    [DataMember]
                    public bool is_service_item;
                    [DataMember]
                    public string hsn_code;
                    [DataMember]
                    public string barcode;
                    /// <summary>
                    /// qty, free_qty, rate and the other amounts below are decimal, with the same
                    /// exact-digit rule as the voucher amounts.
                    /// </summary>
                    [DataMember]
                    public decimal qty;
                    [DataMember]
                    public decimal free_qty;
                    [DataMember]
                    public string unit_name;
                    [DataMember]
                    public decimal rate;
                    [DataMember]
                    public decimal amount;
                    [DataMember]
                    public decimal taxable;
                    [DataMember]
                    public decimal othchrg_before_tax;
                    [DataMember]
                    public decimal discount_before_tax;
                    [DataMember]
                    public decimal othchrg_after_tax;
                    [DataMember]
                    public decimal tax_rate;
                    [DataMember]
                    public decimal tax_amount;
                    [DataMember]
                    public decimal cgst_tax_amount;
                    [DataMember]
                    public decimal sgst_tax_amount;
                    [DataMember]
                    public decimal igst_tax_amount;
                    [DataMember]
                    public decimal cess_rate;
                    [DataMember]
                    public decimal cess_amount;
                    [DataMember]
                    public string order_no;
                    [DataMember]
                    public string batch_no;
                    /// <summary>
                    /// batch_expiry_date is a DateTime, so a missing one is DateTime.MinValue; the
                    /// batch block's ExpDt holds text instead.
                    /// </summary>
                    [DataMember]
                    public DateTime batch_expiry_date;
                }

                public partial class UploadMain
                {
                    /// <summary>
                    /// Creates every block and list that GetEInvoice fills.
                    /// </summary>
                    public UploadMain()
                    {
                        // Each block is created here, so code that fills a record can set a field
                        // such as DocDtls.No without a null check. ItemList starts empty, so a
                        // record with no lines holds an empty list rather than null.
                        TranDtls = new UploadTranDtls();
                        DocDtls = new UploadDocDtls();
                        SellerDtls = new UploadSellerDtls();
                        BuyerDtls = new UploadBuyerDtls();
                        DispDtls = new UploadDispatchDtls();
                        ShipDtls = new UploadShipDtls();
                        ExpDtls = new UploadExpDtls();
                        EwbDtls = new UploadEwbDtls();
                        ValDtls = new UploadValDtls();
                        ItemList = new List<UploadItemDetail>();
                    }
                }

                [DataContract]
                public class UploadTranDtls
                {
                    /// <summary>
                    /// Every field of this block is text, including RegRev and IgstOnIntra, so each
                    /// carries whatever string is placed in it.
                    /// </summary>
                    [DataMember]
                    public string TaxSch;
                    [DataMember]
                    public string SupTyp;
                    [DataMember]
                    public string RegRev;
                    [DataMember]
                    public string EcmGstin;
                    [DataMember]
                    public string IgstOnIntra;
                }

                [DataContract]
                public class UploadDocDtls
                {
                    /// <summary>
                    /// Typ is text holding an InvoiceType member name. Dt is text as well, so its
                    /// date layout is whatever string is stored.
                    /// </summary>
                    [DataMember]
                    public string Typ;
                    [DataMember]
                    public string No;
                    [DataMember]
                    public string Dt;
                }

                [DataContract]
                public class UploadSellerDtls
                {
                    [DataMember]
                    public string Gstin;
                    [DataMember]
                    public string LglNm;
                    [DataMember]
                    public string TrdNm;
                    [DataMember]
                    public string Addr1;
                    [DataMember]
                    public string Addr2;
                    [DataMember]
                    public string Loc;
                    /// <summary>
                    /// Pin is a number and Stcd is text, whereas the input holds both the pin and
                    /// the state code as int.
                    /// </summary>
                    [DataMember]
                    public int Pin;
                    [DataMember]
                    public string Stcd;
                    [DataMember]
                    public string Ph;
                    [DataMember]
                    public string Em;
                }

                [DataContract]
                public class UploadBuyerDtls
                {
                    [DataMember]
                    public string Gstin;
                    [DataMember]
                    public string LglNm;
                    [DataMember]
                    public string TrdNm;
                    /// <summary>
                    /// Pos is text, while the input's place_of_supply_state_code is an int.
                    /// </summary>
                    [DataMember]
                    public string Pos;
                    [DataMember]
                    public string Addr1;
                    [DataMember]
                    public string Addr2;
                    [DataMember]
                    public string Loc;
                    [DataMember]
                    public int Pin;
                    [DataMember]
                    public string Stcd;
                    [DataMember]
                    public string Ph;
                    [DataMember]
                    public string Em;
                }

                [DataContract]
                public class UploadDispatchDtls
                {
                    [DataMember]
                    public string Nm;
                    [DataMember]
                    public string Addr1;
                    [DataMember]
                    public string Addr2;
                    [DataMember]
                    public string Loc;
                    /// <summary>
                    /// Pin is an int here as in the input, so a value of 0 means the input gave
                    /// none.
                    /// </summary>
                    [DataMember]
                    public int Pin;
                    [DataMember]
                    public string Stcd;
                }

                [DataContract]
                public class UploadShipDtls
                {
                    [DataMember]
                    public string Gstin;
                    [DataMember]
                    public string LglNm;
                    [DataMember]
                    public string TrdNm;
                    [DataMember]
                    public string Addr1;
                    [DataMember]
                    public string Addr2;
                    [DataMember]
                    public string Loc;
                    [DataMember]
                    public int Pin;
                    /// <summary>
                    /// Stcd is text in every block, unlike the int state codes of the input.
                    /// </summary>
                    [DataMember]
                    public string Stcd;
                }

                [DataContract]
                public class UploadExpDtls
                {
                    [DataMember]
                    public string ShipBNo;
                    /// <summary>
                    /// ShipBDt is text, while the input's export_transporter_doc_date is a
                    /// DateTime.
                    /// </summary>
                    [DataMember]
                    public string ShipBDt;
                    [DataMember]
                    public string Port;
                    [DataMember]
                    public string RefClm;
                    [DataMember]
                    public string ForCur;
                    [DataMember]
                    public string CntCode;
                    /// <summary>
                    /// ExpDuty is the only amount in the export block; it is decimal and starts at
                    /// 0.
                    /// </summary>
                    [DataMember]
                    public decimal ExpDuty;
                }

                [DataContract]
                public class UploadEwbDtls
                {
                    [DataMember]
                    public string TransId;
                    [DataMember]
                    public string TransName;
                    /// <summary>
                    /// TransMode is a string, not the EWay.TransMode enum, so the input's
                    /// trans_mode has to be turned into text to land here.
                    /// </summary>
                    [DataMember]
                    public string TransMode;
                    /// <summary>
                    /// Distance is an int, like the input's distance.
                    /// </summary>
                    [DataMember]
                    public int Distance;
                    [DataMember]
                    public string TransDocNo;
                    /// <summary>
                    /// TransDocDt is text, while the input's transporter_doc_date is a DateTime.
                    /// </summary>
                    [DataMember]
                    public string TransDocDt;
                    [DataMember]
                    public string VehNo;
                    [DataMember]
                    public string VehType;
                }

                [DataContract]
                public class UploadValDtls
                {
                    /// <summary>
                    /// The value totals are decimal and start at 0, so any total left unset stays 0
                    /// in the record.
                    /// </summary>
                    [DataMember]
                    public decimal AssVal;
                    [DataMember]
                    public decimal CgstVal;
                    [DataMember]
                    public decimal SgstVal;
                    [DataMember]
                    public decimal IgstVal;
                    [DataMember]
                    public decimal CesVal;
                    [DataMember]
                    public decimal StCesVal;
                    [DataMember]
                    public decimal Discount;
                    [DataMember]
                    public decimal OthChrg;
                    [DataMember]
                    public decimal RndOffAmt;
                    [DataMember]
                    public decimal TotInvVal;
                    [DataMember]
                    public decimal TotInvValFc;
                }

                [DataContract]
                public class UploadPayDtls
                {
                }

                [DataContract]
                public class UploadRefDtls
                {
                }

                [DataContract]
                public class UploadRefAddlDocDtls
                {
                }

                [DataContract]
                public class UploadItemDetail
                {
                    /// <summary>
                    /// SlNo is text, not a number.
                    /// </summary>
                    [DataMember]
                    public string SlNo;
                    [DataMember]
                    public string PrdDesc;
                    /// <summary>
                    /// IsServc is text, unlike the input's is_service_item bool.
                    /// </summary>
                    [DataMember]
                    public string IsServc;
                    [DataMember]
                    public string HsnCd;
                    [DataMember]
                    public string Barcde;
                    /// <summary>
                    /// Qty and FreeQty are decimal, like the input's qty and free_qty.
                    /// </summary>
                    [DataMember]
                    public decimal Qty;
                    [DataMember]
                    public decimal FreeQty;
                    [DataMember]
                    public string Unit;
                    [DataMember]
                    public decimal UnitPrice;
                    [DataMember]
                    public decimal TotAmt;
                    [DataMember]
                    public decimal Discount;
                    [DataMember]
                    public decimal PreTaxVal;
                    [DataMember]
                    public decimal AssAmt;
                    [DataMember]
                    public decimal GstRt;
                    [DataMember]
                    public decimal IgstAmt;
                    [DataMember]
                    public decimal CgstAmt;
                    [DataMember]
                    public decimal SgstAmt;
                    [DataMember]
                    public decimal CesRt;
                    [DataMember]
                    public decimal CesAmt;
                    [DataMember]
                    public decimal CesNonAdvlAmt;
                    [DataMember]
                    public decimal StateCesRt;
                    [DataMember]
                    public decimal StateCesAmt;
                    [DataMember]
                    public decimal StateCesNonAdvlAmt;
                    [DataMember]
                    public decimal OthChrg;
                    /// <summary>
                    /// TotItemVal and the other item amounts are decimal and start at 0.
                    /// </summary>
                    [DataMember]
                    public decimal TotItemVal;
                    [DataMember]
                    public string OrdLineRef;
                    [DataMember]
                    public UploadBchDtls BchDtls;
                    [DataMember]
                    public List<UploadAttribDtls> AttribDtls;

                    /// <summary>
                    /// BchDtls is created here so batch fields can be set directly. AttribDtls is
                    /// not created and stays null until it is assigned.
                    /// </summary>
                    public UploadItemDetail()
                    {
                        BchDtls = new UploadBchDtls();
                    }
                }

                [DataContract]
                public class UploadBchDtls
                {
                    [DataMember]
                    public string Nm;
                    /// <summary>
                    /// ExpDt and WrDt are text, so their date layout is whatever string is stored.
                    /// </summary>
                    [DataMember]
                    public string ExpDt;
                    [DataMember]
                    public string WrDt;
                }

                [DataContract]
                public class UploadAttribDtls
                {
                }
            }
        }
    }
}
