// Stand-in for the ExpressGST return-filing service that ExpressGSTIntegration calls, under
// /expressgst/api/v1/. Accounts, tokens, captchas, companies and uploads live in memory; OTPs and
// captcha texts are printed instead of being sent. The GST portal behind it is not rebuilt: any
// non-blank portal user and password pass.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class ExpressGstOtp
    {
        public string mobile_no;
        public string otp;
        public bool verified;
    }

    public class ExpressGstAccount
    {
        public string mobile_no;
        public string email;
        public string full_name;
        public string password;
        public string organization_name;
    }

    public class ExpressGstCaptcha
    {
        public string token;
        public string text;
    }

    public class ExpressGstCompany
    {
        public string company_id;
        public string mobile_no;
        public string gstportal_username;
    }

    public class ExpressGstUpload
    {
        public string return_type;
        public string company_id;
        public string year;
        public string month;
        public string file_name;
        public int size;
    }

    public class ExpressGstStub
    {
        public const string Prefix = "/expressgst/api/v1/";

        /// <summary>
        /// Keyed by otp_verification_id.
        /// </summary>
        public readonly Dictionary<string, ExpressGstOtp> Otps = new Dictionary<string, ExpressGstOtp>();
        public readonly Dictionary<string, ExpressGstAccount> Accounts = new Dictionary<string, ExpressGstAccount>();
        /// <summary>
        /// Token to mobile number.
        /// </summary>
        public readonly Dictionary<string, string> Tokens = new Dictionary<string, string>();
        /// <summary>
        /// Keyed by gpc_id.
        /// </summary>
        public readonly Dictionary<string, ExpressGstCaptcha> Captchas = new Dictionary<string, ExpressGstCaptcha>();
        public readonly List<ExpressGstCompany> Companies = new List<ExpressGstCompany>();
        public readonly List<ExpressGstUpload> Uploads = new List<ExpressGstUpload>();

        private readonly Random random = new Random();

        public string Handle(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath.Substring(Prefix.Length);
            if (request.HttpMethod == "GET" && path == "gstportal/captcha")
            {
                return Captcha(request);
            }
            if (request.HttpMethod != "POST")
            {
                return null;
            }
            switch (path)
            {
                case "auth/send-otp-signup":
                    return SendOtp(JObject.Parse(StubServer.ReadBody(request)));
                case "auth/verify-otp":
                    return VerifyOtp(JObject.Parse(StubServer.ReadBody(request)));
                case "auth/signup":
                    return Signup(JObject.Parse(StubServer.ReadBody(request)));
                case "auth/login":
                    return Login(JObject.Parse(StubServer.ReadBody(request)));
                case "company/":
                    return CreateCompany(request, JObject.Parse(StubServer.ReadBody(request)));
                case "books/sale/import-books":
                    return Upload(request, "GSTR1");
                case "gst2a/import-books":
                    return Upload(request, "GSTR2");
            }
            return null;
        }

        private string SendOtp(JObject body)
        {
            string mobile = (string)body["mobile_no"];
            if (string.IsNullOrWhiteSpace(mobile))
            {
                return Fail("mobile_no is required");
            }
            if (Accounts.ContainsKey(mobile))
            {
                return Fail("mobile_no " + mobile + " is already registered");
            }
            string id = Guid.NewGuid().ToString("N");
            string otp = random.Next(100000, 1000000).ToString();
            Otps[id] = new ExpressGstOtp { mobile_no = mobile, otp = otp };
            Console.WriteLine("expressgst: OTP " + otp + " for " + mobile + ", otp_verification_id " + id);
            return Ok(new JObject { ["otp_verification_id"] = id });
        }

        private string VerifyOtp(JObject body)
        {
            ExpressGstOtp sent;
            if (!Otps.TryGetValue((string)body["otp_verification_id"] ?? "", out sent) || sent.verified || sent.mobile_no != (string)body["mobile_no"])
            {
                return Fail("otp_verification_id is not valid for this mobile_no");
            }
            if (sent.otp != (string)body["otp"])
            {
                return Fail("The OTP is not correct");
            }
            string id = Guid.NewGuid().ToString("N");
            Otps[id] = new ExpressGstOtp { mobile_no = sent.mobile_no, otp = sent.otp, verified = true };
            return Ok(new JObject { ["otp_verification_id"] = id });
        }

        private string Signup(JObject body)
        {
            ExpressGstOtp verified;
            string mobile = (string)body["mobile_no"];
            if (!Otps.TryGetValue((string)body["otp_verification_id"] ?? "", out verified) || !verified.verified || verified.mobile_no != mobile)
            {
                return Fail("otp_verification_id is not verified for this mobile_no");
            }
            if (Accounts.ContainsKey(mobile))
            {
                return Fail("mobile_no " + mobile + " is already registered");
            }
            Accounts[mobile] = new ExpressGstAccount
            {
                mobile_no = mobile,
                email = (string)body["email"],
                full_name = (string)body["full_name"],
                password = (string)body["password"],
                organization_name = (string)body["organization_name"]
            };
            Console.WriteLine("expressgst: account " + JsonConvert.SerializeObject(Accounts[mobile]));
            return Ok(new JObject { ["token"] = NewToken(mobile) });
        }

        private string Login(JObject body)
        {
            ExpressGstAccount account;
            if (!Accounts.TryGetValue((string)body["mobile_no"] ?? "", out account) || account.password != (string)body["password"])
            {
                return Fail("The mobile number or password is not correct");
            }
            return Ok(new JObject { ["token"] = NewToken(account.mobile_no) });
        }

        private string Captcha(HttpListenerRequest request)
        {
            string token = BearerToken(request);
            if (token == null)
            {
                throw new UnauthorizedAccessException("Unauthenticated");
            }
            const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            string text = new string(Enumerable.Range(0, 6).Select(i => letters[random.Next(letters.Length)]).ToArray());
            string gpcId = Guid.NewGuid().ToString("N");
            Captchas[gpcId] = new ExpressGstCaptcha { token = token, text = text };
            string svg = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"120\" height=\"40\"><text x=\"10\" y=\"28\" font-size=\"24\">" + text + "</text></svg>";
            Console.WriteLine("expressgst: captcha " + text + " for gpc_id " + gpcId);
            return Ok(new JObject { ["gpc_id"] = gpcId, ["captcha_image"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(svg)) });
        }

        private string CreateCompany(HttpListenerRequest request, JObject body)
        {
            string token = BearerToken(request);
            ExpressGstCaptcha captcha;
            if (token == null)
            {
                throw new UnauthorizedAccessException("Unauthenticated");
            }
            if (!Captchas.TryGetValue((string)body["gpc_id"] ?? "", out captcha) || captcha.token != token)
            {
                return Fail("gpc_id is not valid");
            }
            if (captcha.text != (string)body["captcha_text"])
            {
                return Fail("The captcha text is not correct");
            }
            if (string.IsNullOrWhiteSpace((string)body["gstportal_username"]) || string.IsNullOrWhiteSpace((string)body["gstportal_password"]))
            {
                return Fail("gstportal_username and gstportal_password are required");
            }
            ExpressGstCompany company = new ExpressGstCompany { company_id = (Companies.Count + 1001).ToString(), mobile_no = Tokens[token], gstportal_username = (string)body["gstportal_username"] };
            Companies.Add(company);
            Console.WriteLine("expressgst: company " + JsonConvert.SerializeObject(company));
            return Ok(new JObject { ["company_id"] = company.company_id });
        }

        private string Upload(HttpListenerRequest request, string returnType)
        {
            string token = BearerToken(request);
            if (token == null)
            {
                throw new UnauthorizedAccessException("Unauthenticated");
            }
            List<StubFile> files = new List<StubFile>();
            NameValueCollection form = StubServer.ReadForm(request, files);
            StubFile file = files.FirstOrDefault(f => f.Field == "file");
            if (!Companies.Any(c => c.company_id == form["company_id"] && c.mobile_no == Tokens[token]))
            {
                return Fail("company_id is not a company of this account");
            }
            if (string.IsNullOrWhiteSpace(form["year"]) || string.IsNullOrWhiteSpace(form["month"]) || file == null || file.Data.Length == 0)
            {
                return Fail("year, month and a non-empty file are required");
            }
            ExpressGstUpload upload = new ExpressGstUpload { return_type = returnType, company_id = form["company_id"], year = form["year"], month = form["month"], file_name = file.Name, size = file.Data.Length };
            Uploads.Add(upload);
            Console.WriteLine("expressgst: upload " + JsonConvert.SerializeObject(upload));
            return Ok(new JObject { ["message"] = returnType + " file received" });
        }

        private string NewToken(string mobile)
        {
            string token = Guid.NewGuid().ToString("N");
            Tokens[token] = mobile;
            return token;
        }

        /// <summary>
        /// The request's Bearer token when it is one this stand-in issued, else null.
        /// </summary>
        private string BearerToken(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"] ?? "";
            string token = header.StartsWith("Bearer ") ? header.Substring(7) : "";
            return Tokens.ContainsKey(token) ? token : null;
        }

        private static string Ok(JObject data)
        {
            return new JObject { ["status"] = 1, ["data"] = data }.ToString(Formatting.None);
        }

        private static string Fail(string reason)
        {
            Console.WriteLine("expressgst: refused: " + reason);
            return new JObject { ["status"] = 0, ["errors"] = reason }.ToString(Formatting.None);
        }
    }
}
