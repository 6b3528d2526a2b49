/*
 * Asks the bank for the status of one or more payments and turns each answer into a result.
 * TransactionEnquiry builds a JSON request from one PaymentTransactionRequest and hands it to
 * postData, which encrypts it with the bank's public certificate and posts it. It then decrypts
 * the reply with DecryptUsingCertificate and reads RESPONSE, STATUS and UTRNUMBER from it.
 * Payment_TransactionStatus calls TransactionEnquiry for each request in turn and gathers the
 * outcomes into one JSON list. The aggregator sits in a static field shared by every call; each
 * enquiry sets it first and reads it back while building the request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Security.Cryptography;
using System.Configuration;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;

namespace Integration
{
    public static partial class BankIntegration
    {
        public static partial class ICICI
        {
            /// <summary>
            /// Asks the bank for one payment's status; Ok carries the UTR number as Message, Error
            /// the bank's STATUS or the failure text.
            /// </summary>
            public static IntegrationRetObject TransactionEnquiry(PaymentTransactionRequest info)
            {
                // This must run before AGGRID is filled in, because AggrID keeps whatever
                // aggregator was set last.
                setAggregator(info.Agregator);
                string sError = string.Empty;
                string sTransactionStatus = string.Empty;
                string sUTR = string.Empty;
                dynamic oDataObject = new JObject();
                oDataObject.AGGRID = AggrID;
                oDataObject.CORPID = info.corp_id;
                oDataObject.USERID = info.user_id;
                oDataObject.URN = info.urn;
                // Hyphens are dropped, so "a1-b2-c3" is sent as "a1b2c3".
                oDataObject.UNIQUEID = info.transaction_id.Replace("-", "");

                string sResult = postData((string)oDataObject.ToString(Newtonsoft.Json.Formatting.None), "TransactionInquiry");
                if (sResult.Contains("POSTERROR:"))
                    return new IntegrationRetObject(IntegrationReturnCode.Error, sResult);
                try
                {
                    // Decrypting and parsing sit inside the try, so a bad base64 reply, a wrong
                    // key or non-JSON text becomes an Error that carries the exception message.
                    sResult = DecryptUsingCertificate(sResult, EncryptionMode.Other);
                    dynamic jsonData = JsonConvert.DeserializeObject<object>(sResult);
                    // On a dynamic JObject a field that is absent reads as null, and the check
                    // below treats null as an empty string.
                    sError = jsonData.RESPONSE;
                    sTransactionStatus = jsonData.STATUS;
                    sUTR = jsonData.UTRNUMBER;
                }
                catch (Exception ex)
                {
                    ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "********ICICI " + ex.Message, "ICIC"); return new IntegrationRetObject(IntegrationReturnCode.Error, ex.Message);
                }
                // Only a reply whose RESPONSE and STATUS both equal "Success", ignoring case,
                // counts as Ok; in every other case, a missing RESPONSE too, STATUS, not
                // RESPONSE, goes back as the error text.
                if ((sError ?? "").ToUpper() == "Success".ToUpper() && (sTransactionStatus ?? "").ToUpper() == "Success".ToUpper())
                {
                    // On success the whole decrypted reply is logged before the UTR is handed
                    // back.
                    ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "*****ICICI-Int : Transaction : Response Decrypted : " + sResult, "ICIC"); return new IntegrationRetObject(IntegrationReturnCode.Ok, sUTR);
                }
                return new IntegrationRetObject(IntegrationReturnCode.Error, sTransactionStatus);
            }            
            /// <summary>
            /// The overall result is Ok for any non-empty list, even when every single enquiry
            /// failed. Each item's own ReturnCode tells them apart: two requests, the first Ok with
            /// UTR "X" and the second Error, give a two-item list under an overall Ok.
            /// </summary>
            public static IntegrationRetObject Payment_TransactionStatus(List<PaymentTransactionRequest> lstInfo)
            {
                if (lstInfo == null || lstInfo.Count <= 0)
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid Input: lstInfo");
                IntegrationRetObject retobj = new IntegrationRetObject(IntegrationReturnCode.Error,"Error");
                List<PaymentTransactionStatusResponse> lstTrnStatus = new List<PaymentTransactionStatusResponse>();
                foreach (var item in lstInfo)
                {
                    IntegrationRetObject retTransobj = TransactionEnquiry(item);
                    PaymentTransactionStatusResponse info = new PaymentTransactionStatusResponse();
                    info.ReturnCode = retTransobj.ReturnCode;
                    // The id is copied as given, with its hyphens, unlike the UNIQUEID sent to the
                    // bank.
                    info.transaction_id = item.transaction_id;
                    if (retTransobj.ReturnCode == IntegrationReturnCode.Ok)
                    {
                        info.error_message = "Success";
                        info.utr_no = retTransobj.Message;
                    }
                    else
                    {
                        // On failure utr_no stays null and the message is the bank's STATUS or the
                        // failure text.
                        info.error_message = retTransobj.Message;
                    }
                    lstTrnStatus.Add(info);
                }
                retobj.JsonDataTable = IntegrationConvert.ClassToJson(lstTrnStatus);
                retobj.Message = "";
                retobj.ReturnCode = IntegrationReturnCode.Ok;
                return retobj;
            }//Payment_TransactionStatus

            public enum EncryptionMode
            {
                Other
            }

            /// <summary>
            /// The aggregator that the request carries as AGGRID; set by setAggregator.
            /// </summary>
            private static string AggrID;

            private static void setAggregator(string aggregator)
            {
                AggrID = aggregator;
            }

            /// <summary>
            /// Encrypts json with the bank's public certificate (RSA, PKCS#1 v1.5, base64 text),
            /// posts it to the bank's address for action and gives back the reply body. A failure
            /// comes back as text beginning "POSTERROR:".
            /// </summary>
            private static string postData(string json, string action)
            {
                try
                {
                    string body;
                    // The certificate file is read again on each call, and only its public key is
                    // used.
                    using (RSA rsa = new X509Certificate2(SettingPath("ICICIBankCertificate")).GetRSAPublicKey())
                    {
                        // PKCS#1 v1.5 padding caps the plaintext at the key size minus 11 bytes,
                        // for example 245 bytes for a 2048-bit key, so the request JSON must fit
                        // in that.
                        body = Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(json), RSAEncryptionPadding.Pkcs1));
                    }
                    using (WebClient client = new WebClient())
                    {
                        client.Headers[HttpRequestHeader.ContentType] = "text/plain";
                        // TrimEnd keeps the join to one slash: a base of "base/" and the action
                        // "TransactionInquiry" give "base/TransactionInquiry". A missing ICICIURL
                        // setting throws inside the try and so also comes back as POSTERROR.
                        return client.UploadString(ConfigurationManager.AppSettings["ICICIURL"].TrimEnd('/') + "/" + action, body);
                    }
                }
                catch (Exception ex)
                {
                    return "POSTERROR:" + ex.Message;
                }
            }

            /// <summary>
            /// Decrypts the bank's base64 reply with the client's private key from its .pfx.
            /// </summary>
            private static string DecryptUsingCertificate(string data, EncryptionMode mode)
            {
                // The .pfx and its password are loaded on each call; any exception here is caught
                // by the caller's try.
                X509Certificate2 certificate = new X509Certificate2(SettingPath("ICICIClientPfx"), ConfigurationManager.AppSettings["ICICIClientPfxPassword"]);
                using (RSA rsa = certificate.GetRSAPrivateKey())
                {
                    // Trim strips whitespace around the base64 text. The decoded bytes must form
                    // one RSA block the size of the key, 256 bytes for a 2048-bit key.
                    return Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(data.Trim()), RSAEncryptionPadding.Pkcs1));
                }
            }

            /// <summary>
            /// A file path from appSettings; a relative one is taken from the running program's folder.
            /// </summary>
            private static string SettingPath(string key)
            {
                // If the setting is already an absolute path, Path.Combine returns it unchanged
                // and the base folder is ignored.
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings[key]);
            }

            /// <summary>
            /// Agregator becomes AGGRID through setAggregator, and transaction_id becomes UNIQUEID
            /// once its hyphens are removed.
            /// </summary>
            [DataContract]
            public class PaymentTransactionRequest
            {
                [DataMember]
                public string Agregator;
                [DataMember]
                public string corp_id;
                [DataMember]
                public string user_id;
                [DataMember]
                public string urn;
                [DataMember]
                public string transaction_id;
            }

            /// <summary>
            /// There is one of these per enquired payment, and utr_no is filled only when
            /// ReturnCode is Ok.
            /// </summary>
            [DataContract]
            public class PaymentTransactionStatusResponse
            {
                [DataMember]
                public IntegrationReturnCode ReturnCode;
                [DataMember]
                public string transaction_id;
                [DataMember]
                public string error_message;
                [DataMember]
                public string utr_no;
            }
        }
    }
}
