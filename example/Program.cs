// Runs one public job of the Integration library and prints what comes back:
// mono example/bin/Debug/net48/Example.exe JOB ARGS...
using System;
using System.Linq;
using Integration;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string job = args.Length > 0 ? args[0] : "";
            switch (job)
            {
                case "whatsapp":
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
            }
            Console.WriteLine("usage: Example.exe JOB ARGS...");
            Console.WriteLine("  whatsapp URL USER PASSWORD PHONES MESSAGE [FILE...]");
            return 1;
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
            return result.ReturnCode == IntegrationReturnCode.Ok ? 0 : 2;
        }
    }
}
