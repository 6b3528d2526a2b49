// Runs one public job of the Integration library and prints what comes back:
// mono example/bin/Debug/net48/Example.exe JOB ARGS...
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Integration;
using Newtonsoft.Json;
using static Integration.GSPIntegrationService.TaxPro.EInvoice;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Takes the job name from args[0] and the job's arguments by position after it. Returns 0
        /// when the job succeeded, 2 when it ran but failed, and 1 after printing usage when the
        /// job is unknown or has too few arguments.
        /// </summary>
        public static int Main(string[] args)
        {
            // With no arguments the job is the empty string, which matches no case and so reaches
            // the usage text.
            string job = args.Length > 0 ? args[0] : "";
            switch (job)
            {
                case "whatsapp":
                    // Each case checks only how many arguments there are; break leaves the switch
                    // for the usage text and exit code 1. Every argument from args[6] on is one
                    // attachment path, so giving none makes an empty list.
                    if (args.Length < 6) break;
                    WhatsAppIntegration.SendWhatsAppMessage(new WhatsAppIntegration.RequestInfo
                    {
                        url = args[1],
                        user_name = args[2],
                        password = args[3],
                        phone_no = args[4],
                        message = args[5],
                        attachment_paths = args.Skip(6).ToList()
                    });
                    Console.WriteLine("SendWhatsAppMessage returned (it gives back nothing; see the stand-in for what arrived)");
                    return 0;
                case "expressgst-otp":
                    if (args.Length < 3) break;
                    return Print(ExpressGSTIntegration.GetOTPForSignup(args[1], args[2]));
                case "expressgst-signup":
                    if (args.Length < 8) break;
                    // Positions follow the usage line: args[5] is the OTP, args[6] the OTP id and
                    // args[7] the organization, all passed after the setup object.
                    return Print(ExpressGSTIntegration.Signup(new ExpressGSTIntegration.IntegrationSetup { mobile_no = args[1], email = args[2], full_name = args[3], password = args[4] }, args[5], args[6], args[7]));
                case "expressgst-login":
                    if (args.Length < 3) break;
                    return Print(ExpressGSTIntegration.Login(args[1], args[2]));
                case "expressgst-captcha":
                    if (args.Length < 2) break;
                    return Print(ExpressGSTIntegration.Captcha(args[1]));
                case "expressgst-company":
                    if (args.Length < 6) break;
                    return Print(ExpressGSTIntegration.GetCompanyID(args[1], args[2], args[3], args[4], args[5]));
                case "expressgst-gstr1":
                    if (args.Length < 6) break;
                    // YEAR and MONTH go through int.Parse, which throws FormatException on text
                    // such as "April". Nothing here catches it, so the program stops with that
                    // exception instead of returning 2.
                    return Print(ExpressGSTIntegration.UploadGSTR1(args[1], int.Parse(args[2]), int.Parse(args[3]), args[4], args[5]));
                case "expressgst-gstr2":
                    if (args.Length < 6) break;
                    return Print(ExpressGSTIntegration.UploadGSTR2(args[1], int.Parse(args[2]), int.Parse(args[3]), args[4], args[5]));
                case "gsp-search":
                    if (args.Length < 2) break;
                    return Print(GSPIntegrationService.TaxPro.SearchTaxPayer(args[1]));
                case "icici-status":
                    if (args.Length < 6) break;
                    // One request is built for each transaction id from args[5] on, all sharing
                    // the aggregator, corp id, user id and urn. For example "icici-status A C U R
                    // T1 T2" sends a list of two requests.
                    return Print(BankIntegration.ICICI.Payment_TransactionStatus(args.Skip(5).Select(id => new BankIntegration.ICICI.PaymentTransactionRequest
                    {
                        Agregator = args[1],
                        corp_id = args[2],
                        user_id = args[3],
                        urn = args[4],
                        transaction_id = id
                    }).ToList()));
                case "einvoice":
                    if (args.Length < 2) break;
                    // The mode defaults to GST. Enum.Parse is case-sensitive here, so "gst" or any
                    // name that is not a member throws ArgumentException.
                    return EInvoice(args[1], args.Length > 2 ? (ProjectMode)Enum.Parse(typeof(ProjectMode), args[2]) : ProjectMode.GST);
            }
            Console.WriteLine("usage: Example.exe JOB ARGS...");
            Console.WriteLine("  whatsapp URL USER PASSWORD PHONES MESSAGE [FILE...]");
            Console.WriteLine("  expressgst-otp MOBILE EMAIL");
            Console.WriteLine("  expressgst-signup MOBILE EMAIL FULL_NAME PASSWORD OTP OTP_ID ORGANIZATION");
            Console.WriteLine("  expressgst-login MOBILE PASSWORD");
            Console.WriteLine("  expressgst-captcha TOKEN");
            Console.WriteLine("  expressgst-company GST_USER GST_PASSWORD GPC_ID CAPTCHA_TEXT TOKEN");
            Console.WriteLine("  expressgst-gstr1|expressgst-gstr2 COMPANY_ID YEAR MONTH FILE TOKEN");
            Console.WriteLine("  gsp-search GSTIN");
            Console.WriteLine("  icici-status AGGREGATOR CORP_ID USER_ID URN TRANSACTION_ID [TRANSACTION_ID...]");
            Console.WriteLine("  einvoice FILE [GST|NonGST]");
            return 1;
        }

        /// <summary>
        /// Checks the vouchers in a JSON file and prints each upload record and each result row.
        /// </summary>
        private static int EInvoice(string file, ProjectMode mode)
        {
            // The columns are the three that AddEWayResponse fills; if any were missing, adding a
            // row would throw.
            DataTable dtResult = new DataTable();
            dtResult.Columns.Add("bill_no");
            dtResult.Columns.Add("irn");
            dtResult.Columns.Add("response");
            string error_message;
            // The whole file is read and deserialized at once, so a file that is not a JSON array
            // of vouchers throws before GetEInvoice runs.
            List<UploadMain> uploads = GetEInvoice(JsonConvert.DeserializeObject<List<EInvoiceDataInput>>(File.ReadAllText(file)), dtResult, mode, out error_message);
            Console.WriteLine("error_message: " + error_message);
            // GetEInvoice may return null. The ?? keeps this loop from throwing, and the null
            // still gives exit code 2 below.
            foreach (UploadMain upload in uploads ?? new List<UploadMain>())
            {
                Console.WriteLine("upload " + upload.bill_id + ": " + IntegrationConvert.ClassToJson(upload));
            }
            foreach (DataRow row in dtResult.Rows)
            {
                // A DBNull irn prints as empty text, and line breaks in a response are replaced
                // with "; " so each row stays on one output line.
                Console.WriteLine("result " + row["bill_no"] + " (irn " + row["irn"] + "): " + ((string)row["response"]).Trim().Replace(Environment.NewLine, "; "));
            }
            return uploads == null ? 2 : 0;
        }

        /// <summary>
        /// Prints the four parts of a job's result.
        /// </summary>
        private static int Print(IntegrationRetObject result)
        {
            Console.WriteLine("ReturnCode: " + result.ReturnCode);
            Console.WriteLine("Message: " + result.Message);
            Console.WriteLine("JsonDataTable: " + result.JsonDataTable);
            Console.WriteLine("JsonDataTableExtn: " + result.JsonDataTableExtn);
            // Only IntegrationReturnCode.Ok maps to 0; any other code gives 2.
            return result.ReturnCode == IntegrationReturnCode.Ok ? 0 : 2;
        }
    }
}
