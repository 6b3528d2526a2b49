/*
 * Wraps a remote GST filing service's JSON API for account signup, login, company registration and
 * uploading GSTR1/GSTR2 files. A caller first gets an OTP id from GetOTPForSignup, then passes the
 * OTP and that id to the public Signup, which verifies the OTP, creates the account and returns
 * the filled setup object with its token. Login also yields a token. With the token, Captcha
 * yields a gpc_id and captcha image, GetCompanyID turns those and portal credentials into a
 * company_id, and the upload methods send a file for that company. Every call's reply is checked
 * for status 1 and mapped to an IntegrationRetObject.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.Net;
using System.IO;
using System.Dynamic;
using System.Web;
using System.Configuration;

using RestSharp;

using Newtonsoft.Json.Linq;

using System.Reflection;

namespace Integration {
    /// <summary>
    /// Holds no state between calls, so callers must keep the token, gpc_id and company_id
    /// themselves and pass them into later calls.
    /// </summary>
    public static class ExpressGSTIntegration {
        [DataContract]
        public class IntegrationSetup {
            [DataMember]
            public string mobile_no;
            [DataMember]
            public string email;
            [DataMember]
            public string full_name;
            [DataMember]
            public string password;

            [DataMember]
            public string token;    //Login TOKEN

            /// <summary>
            /// Stays false until the public Signup completes, which sets it to true together with
            /// token.
            /// </summary>
            [DataMember]
            public bool already_registered;
        }

        /// <summary>
        /// Selects both the endpoint and the HTTP handling in postData: Captcha is sent as GET, and
        /// the last four values get a bearer header.
        /// </summary>
        private enum url_type : int {
            SignupOTP = 0, VerifyOTP = 1, Signup = 2, Login = 3, Captcha = 4, CompanyCreation = 5, GSTR1Upload = 6, GSTR2Upload = 7
        };
        /// <summary>
        /// Maps each call type to its endpoint under one base address (appSettings ExpressGSTURL,
        /// else the service's own); an unmapped type gives an empty URL, which WebRequest.Create
        /// rejects.
        /// </summary>
        private static string GetURL(url_type urltype) {
            string urlBase = ConfigurationManager.AppSettings["ExpressGSTURL"] ?? "https://ab-app.expressgst.com/api/v1";
            switch (urltype) {
                case url_type.Login:
                    return urlBase + "/auth/login";
                case url_type.SignupOTP:
                    return urlBase + "/auth/send-otp-signup";
                case url_type.VerifyOTP:
                    return urlBase + "/auth/verify-otp";
                case url_type.Signup:
                    return urlBase + "/auth/signup";
                case url_type.Captcha:
                    return urlBase + "/gstportal/captcha";
                case url_type.CompanyCreation:
                    return urlBase + "/company/";
                case url_type.GSTR1Upload:
                    return urlBase + "/books/sale/import-books";
                case url_type.GSTR2Upload:
                    return urlBase + "/gst2a/import-books";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Sends one JSON request and returns the raw response body, or an empty string when the
        /// request fails or the GET gives no response.
        /// </summary>
        private static string postData(url_type urltype, string dataString, string login_token = "") {
            string url = GetURL(urltype);
            string responseText = string.Empty;
            try {
                ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "urltype: " + urltype.ToString(), "ExpressGSTPost_");

                // ServicePointManager settings are process-wide, so forcing TLS 1.2 here also
                // applies to any other HTTP calls made later in the same process.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                WebRequest req = WebRequest.Create(url);
                // Timeout is in milliseconds, so 12000000 allows 200 minutes per request.
                req.Timeout = 12000000;
                req.ContentType = "application/json";
                bool bWriteData = false;
                // Captcha is the only GET, so its body is never written and ContentLength stays
                // unset.
                if (urltype == url_type.Captcha) {
                    req.Method = WebRequestMethods.Http.Get;
                } else {
                    req.Method = WebRequestMethods.Http.Post;
                    bWriteData = true;
                    // The byte count uses UTF-8 without BOM, which matches StreamWriter's default
                    // encoding, so the declared length equals the bytes written. For example, "é"
                    // counts as 2 bytes, not 1 character.
                    req.ContentLength = new UTF8Encoding(false).GetByteCount(dataString);
                }
                // Login and signup calls send no Authorization header. An empty login_token still
                // sends the header with "Bearer " alone.
                if(urltype==url_type.Captcha || urltype==url_type.CompanyCreation || urltype==url_type.GSTR1Upload || urltype==url_type.GSTR2Upload) {
                    req.Headers.Add("Authorization", "Bearer " + login_token);
                }
                if (bWriteData) {
                    try {
                        using (var streamWriter = new StreamWriter(req.GetRequestStream())) {
                            streamWriter.Write(dataString);
                        }
                        // GetResponse throws on HTTP error statuses. The catch below then logs the
                        // error, the error body is never read, and the caller gets an empty string
                        // that it reports as a blank response.
                        using (var streamReader = new StreamReader(req.GetResponse().GetResponseStream())) {
                            responseText = streamReader.ReadToEnd();
                        }
                    } catch (Exception ex) {
                        // Catches every exception from writing or reading, so the POST path
                        // returns an empty string instead of throwing.
                        ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express GST : Exception: " + urltype.ToString() + " " + ex.Message + ", Ex.Data: " + ex.Data.ToString(), "ExpressGST");
                    }
                } else {
                    WebResponse resp = req.GetResponse();
                    if (resp != null) {
                        using (var streamReader = new StreamReader(resp.GetResponseStream())) {
                            responseText = streamReader.ReadToEnd();
                        }
                    }
                }
                return responseText;
            } catch (WebException ex) {
                // Only WebException is caught here. It covers failures on the GET path and during
                // request setup outside the inner try.
                ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express GST : Exception: " + urltype.ToString() + " " + ex.Message + ", Ex.Data: " + ex.Data.ToString(), "ExpressGST");
            }
            return responseText;
        }
        private static string postData_UploadGSTR1GSTR2(url_type urltype, string company_id, int year, int month, string file, string LoginToken) {
            // The full endpoint URL becomes the client's base, so the request itself needs no
            // resource path.
            var client = new RestClient(GetURL(urltype));
            var request = new RestRequest(Method.POST);
            try {
                request.AddHeader("Authorization", "Bearer " + LoginToken);
                request.RequestFormat = DataFormat.Json;
                // This 30000 ms (30 second) timeout applies only to uploads. postData uses its
                // own, much longer timeout.
                request.Timeout = 30000;
                // company_id, year and month go as form fields next to the file part, so the
                // server reads them from the multipart body.
                request.AddParameter("company_id", company_id);
                request.AddParameter("year", year);
                request.AddParameter("month", month);
                request.AddFile("file", file.Replace("\\", "/"));
                IRestResponse response = client.Execute(request);
                return response.Content;
            } catch (Exception ex) {
                ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express GST : Exception: " + ex.Message, "ExpressGST");
                return string.Empty;
            }
        }

        #region "New"
        /// <summary>
        /// Second step of signup, after GetOTPForSignup. Only info, otp and otp_verification_id are
        /// null-checked, and any failing step's result is returned unchanged. On success, info is
        /// changed in place and also returned serialized.
        /// </summary>
        public static IntegrationRetObject Signup(IntegrationSetup info, string otp, string otp_verification_id, string organization_name) {
            if (info == null) {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid Input: info");
            }
            if (otp == null) {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid Input: otp");
            }
            if (otp_verification_id == null) {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid Input: otp_verification_id");
            }

            IntegrationRetObject ret = VerifyOTPForSignup(info, otp, otp_verification_id);
            if (ret.ReturnCode != IntegrationReturnCode.Ok) {
                return ret;
            }
            // Verification returns its own otp_verification_id. That returned id, not the one
            // passed in, must be sent to the signup call.
            otp_verification_id = ret.JsonDataTable;

            ret = Signup(info, otp_verification_id, organization_name);
            if (ret.ReturnCode != IntegrationReturnCode.Ok) {
                return ret;
            }
            // Writes into the caller's object, so the caller's info holds the token even if it
            // ignores the returned JSON.
            info.token = ret.JsonDataTable;
            info.already_registered = true;

            ret.ReturnCode = IntegrationReturnCode.Ok;
            ret.Message = "";
            // The Ok result carries the whole updated setup object as JSON rather than the bare
            // token. Callers read token and already_registered from it.
            ret.JsonDataTable = IntegrationConvert.ClassToJson(info);
            return ret;
        }

        /// <summary>
        /// First step of signup. On success, JsonDataTable holds the otp_verification_id that the
        /// caller passes with the user's OTP to the public Signup.
        /// </summary>
        public static IntegrationRetObject GetOTPForSignup(string mobile_no, string email) {
            // Setting members on a dynamic JObject adds JSON properties in order, so this
            // serializes compactly to {"country_code":"+91","mobile_no":...,"email":...}.
            dynamic obj = new JObject();
            obj.country_code = "+91";
            obj.mobile_no = mobile_no;
            obj.email = email;
            string sJSON = obj.ToString(Newtonsoft.Json.Formatting.None);
            string myRet = postData(url_type.SignupOTP, sJSON);
            if (string.IsNullOrWhiteSpace(myRet)) {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from ExpressGST: ExpressGSTIntegration: GetOTPForSignup, sJSON: " + sJSON);
            } else {
                dynamic dRet = IntegrationConvert.JsonToDynamicObject(myRet);
                if (dRet == null) {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express GST Signup Generate OTP Failure : " + myRet, "");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + myRet);
                }
                // The service's envelope uses status 1 for success, with errors on failure and the
                // payload under data. Each method below checks it the same way.
                if (dRet.status != 1) {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express GST Signup Generate OTP Failure : " + myRet, "");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + dRet.errors);
                }
                IntegrationRetObject ret = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
                // JsonDataTable is used here to return a plain id string, not a table.
                ret.JsonDataTable = dRet.data.otp_verification_id;
                return ret;
            }
        }
        /// <summary>
        /// Sends the mobile number, OTP and id from GetOTPForSignup. The id in the reply is
        /// returned for the account creation call.
        /// </summary>
        private static IntegrationRetObject VerifyOTPForSignup(IntegrationSetup info, string otp, string otp_verification_id) {
            dynamic obj = new JObject();
            obj.country_code = "+91";
            obj.mobile_no = info.mobile_no;
            obj.otp_verification_id = otp_verification_id;
            obj.otp = otp;

            string sJSON = obj.ToString(Newtonsoft.Json.Formatting.None);
            string myRet = postData(url_type.VerifyOTP, sJSON);

            if (string.IsNullOrWhiteSpace(myRet)) {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from ExpressGST Verify OTP");
            } else {
                dynamic dRet = IntegrationConvert.JsonToDynamicObject(myRet);
                if (dRet == null) {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express GST Signup Verify OTP Failure : " + myRet, "");

                    return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + myRet);
                }
                if (dRet.status != 1) {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express GST Signup Verify OTP Failure : " + myRet, "");

                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + dRet.errors);
                }

                IntegrationRetObject ret = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
                ret.JsonDataTable = dRet.data.otp_verification_id;
                return ret;
            }
        }
        /// <summary>
        /// Creates the account using the verified OTP id. On success, the login token from
        /// data.token is returned in JsonDataTable.
        /// </summary>
        private static IntegrationRetObject Signup(IntegrationSetup info, string otp_verification_id, string organization_name) {
            dynamic obj = new JObject();
            obj.otp_verification_id = otp_verification_id;
            obj.country_code = "+91";
            obj.mobile_no = info.mobile_no;
            obj.email = info.email;
            obj.full_name = info.full_name;
            obj.password = info.password;
            // The confirmation field is filled from the same password, so it always matches.
            obj.password_confirmation = info.password;
            obj.utm_source = "calveria";
            obj.organization_name = IntegrationConvert.LeftString(organization_name, 75);
            obj.organization_type = "CORPORATE";

            string sJSON = obj.ToString(Newtonsoft.Json.Formatting.None);

            string myRet = postData(url_type.Signup, sJSON);
            if (string.IsNullOrWhiteSpace(myRet)) {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from ExpressGST Signup");
            } else {
                dynamic dRet = IntegrationConvert.JsonToDynamicObject(myRet);
                if (dRet == null) {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express GST Signup Failure : " + myRet, "");

                    return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + myRet);
                }
                if (dRet.status != 1) {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express GST Signup Failure : " + myRet, "");

                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + dRet.errors);
                }
                IntegrationRetObject ret = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
                ret.JsonDataTable = dRet.data.token;
                return ret;
            }
        }

        /// <summary>
        /// Returns a bearer token in JsonDataTable for the Captcha, GetCompanyID and upload calls.
        /// </summary>
        static public IntegrationRetObject Login(string mobile_no, string password) {
            dynamic obj = new JObject();
            obj.country_code = "+91";
            obj.mobile_no = mobile_no;
            obj.password = password;

            string sJSON = obj.ToString(Newtonsoft.Json.Formatting.None);
            string myRet = postData(url_type.Login, sJSON);

            if (string.IsNullOrWhiteSpace(myRet)) {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from ExpressGST Login");
            } else {
                dynamic dRet = IntegrationConvert.JsonToDynamicObject(myRet);
                if (dRet == null) {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express GST Login Failure : " + myRet, "");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + myRet);
                }
                if (dRet.status != 1) {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express GST Login Failure : " + myRet, "");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + dRet.errors);
                }
                IntegrationRetObject ret = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
                ret.JsonDataTable = dRet.data.token;
                return ret;
            }
        }
        #endregion
        #region "CompanyCreation"
        /// <summary>
        /// Must run before GetCompanyID: it yields the gpc_id that ties the captcha image to the
        /// later company creation request.
        /// </summary>
        static public IntegrationRetObject Captcha(string login_token) {
            dynamic obj = new JObject();

            // The body built here is never sent, because postData issues Captcha as a GET and
            // skips writing data.
            string sJSON = obj.ToString(Newtonsoft.Json.Formatting.None);
            string myRet = postData(url_type.Captcha, sJSON, login_token);

            if (string.IsNullOrWhiteSpace(myRet)) {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from ExpressGST Captcha, login_token: " + login_token);
            } else {
                dynamic dRet = IntegrationConvert.JsonToDynamicObject(myRet);
                if (dRet == null) {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express GST Captcha Failure : " + myRet, "");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + myRet);
                }
                if (dRet.status != 1) {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express GST Captcha Failure : " + myRet, "");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + dRet.errors);
                }
                IntegrationRetObject ret = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
                // gpc_id goes in JsonDataTable and the image in JsonDataTableExtn. The text the
                // user reads from the image is passed to GetCompanyID with this gpc_id.
                ret.JsonDataTable = dRet.data.gpc_id;
                ret.JsonDataTableExtn = dRet.data.captcha_image;
                return ret;
            }
        }
        /// <summary>
        /// Registers a company by posting GST portal credentials, the captcha answer and the gpc_id
        /// from Captcha, authorized by the login token. The returned company_id is what the upload
        /// methods need.
        /// </summary>
        static public IntegrationRetObject GetCompanyID(string GSTUserName, string GSTUserPassword, string gpc_id, string captcha_text, string login_token) {
            dynamic obj = new JObject();
            obj.gstportal_username = GSTUserName;
            obj.gstportal_password = GSTUserPassword;
            obj.captcha_text = captcha_text;
            obj.gpc_id = gpc_id;

            string sJSON = obj.ToString(Newtonsoft.Json.Formatting.None);

            string myRet = postData(url_type.CompanyCreation, sJSON, login_token);
            if (string.IsNullOrWhiteSpace(myRet)) {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from ExpressGST Company Creation");
            } else {
                dynamic dRet = IntegrationConvert.JsonToDynamicObject(myRet);
                if (dRet == null) {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express GST Company Creation Failure : " + myRet, "");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + myRet);
                }
                if (dRet.status != 1) {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express GST Company Creation Failure : " + myRet, "");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + dRet.errors);
                }
                IntegrationRetObject ret = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
                ret.JsonDataTable = dRet.data.company_id;
                return ret;
            }
        }
        #endregion

        /// <summary>
        /// Sends the file as multipart to the sales-books import endpoint. Only the status is
        /// checked, and the Ok result carries no data.
        /// </summary>
        static public IntegrationRetObject UploadGSTR1(string company_id, int year, int month, string file, string LoginToken) {
            string myRet = postData_UploadGSTR1GSTR2(url_type.GSTR1Upload, company_id, year, month, file, LoginToken);
            if (string.IsNullOrWhiteSpace(myRet)) {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from ExpressGST Upload GSTR1");
            } else {
                dynamic dRet = IntegrationConvert.JsonToDynamicObject(myRet);
                if (dRet == null) {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express GST Upload GSTR1 Failure : " + myRet, "");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + myRet);
                }
                if (dRet.status != 1) {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express GST Upload GSTR1 Failure : " + myRet, "");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + dRet.errors);
                }
                return new IntegrationRetObject(IntegrationReturnCode.Ok, "");
            }
        }
        /// <summary>
        /// Same flow as UploadGSTR1, but against the GSTR2 import endpoint, with its own log and
        /// error messages.
        /// </summary>
        static public IntegrationRetObject UploadGSTR2(string company_id, int year, int month, string file, string LoginToken) {
            string myRet = postData_UploadGSTR1GSTR2(url_type.GSTR2Upload, company_id, year, month, file, LoginToken);
            if (string.IsNullOrWhiteSpace(myRet)) {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from ExpressGST Upload GSTR2");
            } else {
                dynamic dRet = IntegrationConvert.JsonToDynamicObject(myRet);
                if (dRet == null) {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express GST Upload GSTR2 Failure : " + myRet, "");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + myRet);
                }
                if (dRet.status != 1) {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express GST Upload GSTR2 Failure : " + myRet, "");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + dRet.errors);
                }
                return new IntegrationRetObject(IntegrationReturnCode.Ok, "");
            }
        }
    }
}
