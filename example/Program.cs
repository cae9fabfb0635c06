using System;
using System.IO;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.FTaxBase;
using ClassLibrary1;

/// <summary>
/// Plays the host's part: sets the host's settings, calls the entry of the job named on the
/// command line with the JSON files given, and prints what comes back.
/// </summary>
static class Program
{
    static string Json(string path)
    {
        return File.ReadAllText(path);
    }

    /// <summary>
    /// The job's result is the exit code. Usage exits with 2.
    /// </summary>
    static int Main(string[] args)
    {
        // Read before the job is chosen, so PlatformPort must parse as an int for every job.
        InitData.url = PropertyUtil.GetValue("PlatformUrl");
        InitData.port = int.Parse(PropertyUtil.GetValue("PlatformPort"));
        HXTaxCard host = new HXTaxCard();
        int result;
        // With no arguments, the usage is printed. Missing arguments after the job name throw.
        switch (args.Length == 0 ? "" : args[0])
        {
            case "register":
                result = InitData.checkDiskRegist(args[1], args[2], args[3]);
                Console.WriteLine("result: " + result + " " + (result == 0 ? "disk " + InitData.diskCode + " " + InitData.sellName : InitData.initError));
                return result;
            case "identity":
                ITaxCardInfo info = TaxCardInfo.GetInstance();
                TaxCard card = TaxCard.CreateInstance(CTaxCardType.TAX_CARD_TYPE_DISK);
                Console.WriteLine("result: taxCode " + info.taxCode + ", machine " + info.MachineCode + ", corporation " + card.Corporation + ", disk " + card.GetInvControlNum() + ", region " + card.RegionCode);
                return 0;
            case "check":
                Console.WriteLine("result: \"" + host.IxCheckGeneralData(Json(args[1]), args[2]) + "\"");
                return 0;
            case "check-disk":
                Console.WriteLine("result: \"" + host.IxCheckDiskData(Json(args[1])) + "\"");
                return 0;
            case "issue":
                // Only a second argument of exactly "red" issues a red invoice (1).
                result = host.IxMakeInvoice(Json(args[1]), args.Length > 2 && args[2] == "red" ? 1 : 0);
                break;
            case "void":
                result = host.IxInvalidInvoice(Json(args[1]));
                break;
            case "upload":
                result = host.IxUploadInvoice(Json(args[1]), Json(args[2]), args.Length > 3 ? args[3] : "invoice/fill");
                break;
            case "abort":
                // Quits the host first, then uploads as "invoice/fill".
                host.IxQuit();
                result = host.IxUploadInvoice(Json(args[1]), Json(args[2]), "invoice/fill");
                break;
            case "company":
                // networkSetting runs only when checkTaxCardMethod passes. Otherwise the result is
                // 1.
                result = InitData.checkTaxCardMethod() ? InitData.networkSetting() : 1;
                Console.WriteLine("result: " + result + " " + InitData.initError);
                return result;
            case "print":
                string error;
                result = b.PrintEntry.Print(Json(args[1]), out error);
                Console.WriteLine("result: " + result + " " + error);
                return result;
            default:
                Console.WriteLine("jobs: register <taxcode> <disk> <org> | identity | check <json> <invoice/fill|invoice/hedge|invoice/cancel> | check-disk <json> | issue <json> [red] | void <json> | upload <json> <result json> [pack] | abort <json> <result json> | company | print <json>");
                return 2;
        }
        // Only jobs that break reach here and print the host's return string.
        Console.WriteLine("result: " + result + " " + host.getReturnStr(0));
        return result;
    }
}
