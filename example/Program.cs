/*
 * Reads the QWC file named by the single argument, prints each of its settings, then runs
 * validation and prints the result, the validation message and the server certificate's name,
 * issuer and expiry. Any exception from reading or validating is caught and only its message is
 * printed. The process returns 0 on success and 1 on a wrong argument count or an error.
 */
using System;
using QBWebConnector;

namespace QWCCheck
{
    /// <summary>
    /// Reads a QWC file, prints its settings and validates its URLs.
    /// Usage: QWCCheck file.qwc
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            // Exactly one argument is accepted; none or several print the usage line and return 1.
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: QWCCheck <file.qwc>");
                return 1;
            }
            try
            {
                QWCReader reader = new QWCReader(args[0], true);
                Console.WriteLine("AppName:   " + reader.AppName);
                Console.WriteLine("AppID:     " + reader.AppID);
                // A REST description carries no AppURL, so its authenticate URL is shown in place
                // of the service URL.
                Console.WriteLine("URL:       " + (reader.appType == "REST" ? reader.rest_authenticateURL : reader.AppURL));
                Console.WriteLine("Support:   " + reader.AppSupport);
                Console.WriteLine("UserName:  " + reader.Username);
                Console.WriteLine("OwnerID:   " + reader.OwnerID);
                Console.WriteLine("FileID:    " + reader.FileID);
                Console.WriteLine("QBType:    " + reader.QBType);
                Console.WriteLine("Style:     " + reader.Style);
                Console.WriteLine("RunEvery:  " + reader.RunEvery + " s");
                Console.WriteLine("AuthFlags: " + reader.AuthFlags);
                Console.WriteLine("AppType:   " + reader.appType);
                Console.WriteLine("Validate:  " + reader.Validate());
                Console.WriteLine("Message:   " + reader.ValidateMsg);
                Console.WriteLine("Cert:      " + reader.CertName + " / " + reader.CertIssuer + " / " + reader.CertExpires);
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
