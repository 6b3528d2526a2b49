/*
 * Looks up a taxpayer by GST number through a remote service and turns the JSON reply into both a
 * readable text summary and a structured record. SearchTaxPayer builds the request URL with
 * getUrl, sends a GET with postData, and parses the body into a dynamic object. It then fills the
 * summary and a SearchTaxPayerResponse from the same fields and returns both in one
 * IntegrationRetObject.
 */
using System;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using RestSharp;
namespace Integration {
    public static partial class GSPIntegrationService {

        #region TaxPro
       
        public partial class TaxPro {
            public static IntegrationRetObject SearchTaxPayer(string gst_no) {
                IntegrationRetObject objRet = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
                
                string url = getUrl(urlType.SearchTaxPayer, gst_no,"","","","","","","");
                // getUrl signals failure by returning text that starts with "Error". That text
                // becomes the error message, and no request is sent.
                if (url.StartsWith("Error")) { return new IntegrationRetObject(IntegrationReturnCode.Error, url); }
               
                string payload = postData(url, "",requestType.Get);

                SearchTaxPayerResponse taxPayer = new SearchTaxPayerResponse();
                String summary = "";
                // Only a body containing "lgnm" is parsed. Otherwise, or if parsing yields null,
                // the method still returns Ok, with an empty summary and a default record.
                if (!String.IsNullOrWhiteSpace(payload) && payload.Contains("lgnm")) { 
                    dynamic data = IntegrationConvert.JsonToDynamicObject(payload);
                    if (data != null)
                    {
                        summary += String.Concat("Company Name: " + IntegrationConvert.ToString(data.tradeNam), Environment.NewLine);
                        summary += String.Concat("GSTN No: " + IntegrationConvert.ToString(data.gstin), Environment.NewLine);
                        summary += String.Concat("Reg. Date: " + IntegrationConvert.ToString(data.rgdt), Environment.NewLine);
                        summary += String.Concat("Status: " + IntegrationConvert.ToString(data.sts) + " Type: " + IntegrationConvert.ToString(data.dty), Environment.NewLine);
                        summary += "Address: " + IntegrationConvert.ToString(data.pradr.addr.bnm) + " " + IntegrationConvert.ToString(data.pradr.addr.flno) + " " + IntegrationConvert.ToString(data.pradr.addr.st) + Environment.NewLine
                            + IntegrationConvert.ToString(data.pradr.addr.loc) + " " + IntegrationConvert.ToString(data.pradr.addr.bno) + Environment.NewLine
                            + IntegrationConvert.ToString(data.pradr.addr.dst) + " " + IntegrationConvert.ToString(data.pradr.addr.stcd) + Environment.NewLine
                            + IntegrationConvert.ToString(data.pradr.addr.city) + " " + IntegrationConvert.ToString(data.pradr.addr.pncd);

                        taxPayer.description = summary;
                        taxPayer.company_name = IntegrationConvert.ToString(data.tradeNam);
                        taxPayer.contact_person = IntegrationConvert.ToString(data.lgnm);
                        taxPayer.gstin = IntegrationConvert.ToString(data.gstin);
                        taxPayer.reg_date = IntegrationConvert.ToString(data.rgdt);
                        taxPayer.status = IntegrationConvert.ToString(data.sts);
                        taxPayer.gst_type = IntegrationConvert.ToString(data.dty);
                        taxPayer.address = IntegrationConvert.ToString(data.pradr.addr.bno) + " " + IntegrationConvert.ToString(data.pradr.addr.flno) + " " + IntegrationConvert.ToString(data.pradr.addr.bnm) + Environment.NewLine
                            + IntegrationConvert.ToString(data.pradr.addr.st) + " " + IntegrationConvert.ToString(data.pradr.addr.loc) + Environment.NewLine
                            + IntegrationConvert.ToString(data.pradr.addr.stcd) + " " + IntegrationConvert.ToString(data.pradr.addr.city) + " " + IntegrationConvert.ToString(data.pradr.addr.pncd);
                        taxPayer.state_code = IntegrationConvert.ToString(data.pradr.addr.stcd);
                        // state_id is given the same value as state_code.
                        taxPayer.state_id = taxPayer.state_code; 
                        taxPayer.city = IntegrationConvert.ToString(data.pradr.addr.city);
                        taxPayer.pincode =IntegrationConvert.ToString(data.pradr.addr.pncd);
                        // Takes the ten characters after the first two, so "27ABCDE1234F1Z5" gives
                        // "ABCDE1234F". A gstin shorter than 12 characters makes Substring throw.
                        taxPayer.pan = taxPayer.gstin.Substring(2, 10);
                    }
                }
               
                // The record is serialized to JSON in JsonDataTableExtn, and the plain-text
                // summary goes in JsonDataTable.
                return new IntegrationRetObject(IntegrationReturnCode.Ok,"") { JsonDataTableExtn = IntegrationConvert.ClassToJson(taxPayer), JsonDataTable = summary};
            }
        }
        #endregion
    }
}
