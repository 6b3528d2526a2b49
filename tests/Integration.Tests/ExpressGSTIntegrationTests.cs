using System.IO;
using System.Linq;
using Stubs;
using Xunit;

namespace Integration.Tests
{
    /// <summary>
    /// Joining the stubs collection makes xUnit hand in the one StubFixture. xUnit then runs these
    /// tests one at a time, never alongside other classes in that collection.
    /// </summary>
    [Collection("stubs")]
    public class ExpressGSTIntegrationTests
    {
        private readonly ExpressGstStub stub;

        public ExpressGSTIntegrationTests(StubFixture fixture)
        {
            stub = fixture.Server.ExpressGst;
        }

        private ExpressGSTIntegration.IntegrationSetup NewSetup(string mobile)
        {
            return new ExpressGSTIntegration.IntegrationSetup { mobile_no = mobile, email = mobile + "@example.com", full_name = "Asha Rao", password = "pw-" + mobile };
        }

        /// <summary>
        /// Signs up a new account through the public methods and gives its login token.
        /// </summary>
        private string SignedUpToken(string mobile)
        {
            IntegrationRetObject otpId = ExpressGSTIntegration.GetOTPForSignup(mobile, mobile + "@example.com");
            Assert.Equal(IntegrationReturnCode.Ok, otpId.ReturnCode);
            IntegrationRetObject signup = ExpressGSTIntegration.Signup(NewSetup(mobile), stub.Otps[otpId.JsonDataTable].otp, otpId.JsonDataTable, "Rao Traders");
            Assert.Equal(IntegrationReturnCode.Ok, signup.ReturnCode);
            return (string)Newtonsoft.Json.Linq.JObject.Parse(signup.JsonDataTable)["token"];
        }

        [Fact]
        public void SignupVerifiesTheOtpAndGivesTheSetupWithItsToken()
        {
            IntegrationRetObject otpId = ExpressGSTIntegration.GetOTPForSignup("9800000001", "a@example.com");
            ExpressGSTIntegration.IntegrationSetup info = NewSetup("9800000001");

            IntegrationRetObject signup = ExpressGSTIntegration.Signup(info, stub.Otps[otpId.JsonDataTable].otp, otpId.JsonDataTable, "Rao Traders");

            Assert.Equal(IntegrationReturnCode.Ok, signup.ReturnCode);
            Assert.Contains("\"already_registered\":true", signup.JsonDataTable);
            Assert.Contains("\"token\":\"" + info.token + "\"", signup.JsonDataTable);
            Assert.Equal("9800000001", stub.Tokens[info.token]);
            Assert.Equal("Rao Traders", stub.Accounts["9800000001"].organization_name);
        }

        [Fact]
        public void LoginWithTheRightPasswordGivesAToken()
        {
            SignedUpToken("9800000002");

            IntegrationRetObject login = ExpressGSTIntegration.Login("9800000002", "pw-9800000002");

            Assert.Equal(IntegrationReturnCode.Ok, login.ReturnCode);
            // Login's JsonDataTable is the bare token, not JSON.
            Assert.Equal("9800000002", stub.Tokens[login.JsonDataTable]);
        }

        [Fact]
        public void CaptchaThenCompanyCreationGivesACompanyId()
        {
            string token = SignedUpToken("9800000003");

            IntegrationRetObject captcha = ExpressGSTIntegration.Captcha(token);
            IntegrationRetObject company = ExpressGSTIntegration.GetCompanyID("portal-user", "portal-pw", captcha.JsonDataTable, stub.Captchas[captcha.JsonDataTable].text, token);

            Assert.False(string.IsNullOrEmpty(captcha.JsonDataTableExtn));
            Assert.Equal(IntegrationReturnCode.Ok, company.ReturnCode);
            Assert.Equal("9800000003", stub.Companies.Single(c => c.company_id == company.JsonDataTable).mobile_no);
        }

        [Fact]
        public void EachUploadLandsAtItsOwnEndpointWithTheFile()
        {
            string token = SignedUpToken("9800000004");
            IntegrationRetObject captcha = ExpressGSTIntegration.Captcha(token);
            string companyId = ExpressGSTIntegration.GetCompanyID("u", "p", captcha.JsonDataTable, stub.Captchas[captcha.JsonDataTable].text, token).JsonDataTable;
            // The file holds {"b2b":[]}, which File.WriteAllText writes as 10 bytes of UTF-8
            // without a byte order mark. That is the size checked below.
            string file = Path.Combine(Path.GetTempPath(), "r1-upload.json");
            File.WriteAllText(file, "{\"b2b\":[]}");

            IntegrationRetObject gstr1 = ExpressGSTIntegration.UploadGSTR1(companyId, 2026, 11, file, token);
            IntegrationRetObject gstr2 = ExpressGSTIntegration.UploadGSTR2(companyId, 2026, 10, file, token);

            Assert.Equal(IntegrationReturnCode.Ok, gstr1.ReturnCode);
            Assert.Equal(IntegrationReturnCode.Ok, gstr2.ReturnCode);
            ExpressGstUpload[] uploads = stub.Uploads.Where(u => u.company_id == companyId).ToArray();
            // Uploads are recorded in call order, each with its return type, year and month. The
            // file name is recorded without the temp folder.
            Assert.Equal(new[] { "GSTR1 2026-11", "GSTR2 2026-10" }, uploads.Select(u => u.return_type + " " + u.year + "-" + u.month));
            Assert.All(uploads, u => Assert.Equal("r1-upload.json", u.file_name));
            Assert.All(uploads, u => Assert.Equal(10, u.size));
        }

        [Fact]
        public void ErrorsComeBackAsText()
        {
            IntegrationRetObject otpId = ExpressGSTIntegration.GetOTPForSignup("9800000005", "e@example.com");
            string otp = stub.Otps[otpId.JsonDataTable].otp;
            // Takes whichever of the two fixed codes differs from the real OTP, so this one is
            // always wrong.
            string wrongOtp = otp == "123456" ? "654321" : "123456";

            Assert.Equal("Invalid Input: otp", ExpressGSTIntegration.Signup(NewSetup("9800000005"), null, otpId.JsonDataTable, "Org").Message);

            IntegrationRetObject wrong = ExpressGSTIntegration.Signup(NewSetup("9800000005"), wrongOtp, otpId.JsonDataTable, "Org");
            Assert.Equal(IntegrationReturnCode.Error, wrong.ReturnCode);
            Assert.Equal("Error: The OTP is not correct", wrong.Message);
            // A failed OTP check leaves no account behind.
            Assert.False(stub.Accounts.ContainsKey("9800000005"));

            SignedUpToken("9800000006");
            IntegrationRetObject login = ExpressGSTIntegration.Login("9800000006", "not-the-password");
            Assert.Equal(IntegrationReturnCode.Error, login.ReturnCode);
            Assert.Equal("Error: The mobile number or password is not correct", login.Message);

            IntegrationRetObject captcha = ExpressGSTIntegration.Captcha("not-a-token");
            Assert.Equal(IntegrationReturnCode.Error, captcha.ReturnCode);
            // An unknown token is reported as a blank captcha response, and the message names the
            // token.
            Assert.Equal("Blank Response from ExpressGST Captcha, login_token: not-a-token", captcha.Message);
        }
    }
}
