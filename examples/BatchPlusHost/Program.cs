// The host's part, and no more: the design program creates ImportExport through COM and calls it.
// This example creates it, calls the method that its command line names and prints the result.
using System;
using BelneLia.BatchPlus.Xml;

namespace BatchPlusHost
{
    class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            string strCall = args.Length > 0 ? args[0] : string.Empty;
            if (strCall != "SaveStepToXml" && strCall != "SaveStepToBatchML" && strCall != "LoadRecipeFromXmlSource")
            {
                Console.Error.WriteLine("usage: BatchPlusHost.exe SaveStepToXml|SaveStepToBatchML <step file> [<target file>]");
                Console.Error.WriteLine("       BatchPlusHost.exe LoadRecipeFromXmlSource <project file> [<source file> <source type>]");
                return 1;
            }
            IImportExport importExport = new ImportExport();
            if (strCall == "SaveStepToXml")
                Console.WriteLine(importExport.SaveStepToXml(GetArg(args, 1), GetArg(args, 2)));
            else if (strCall == "SaveStepToBatchML")
                Console.WriteLine(importExport.SaveStepToBatchML(GetArg(args, 1), GetArg(args, 2)));
            else
                Console.WriteLine(importExport.LoadRecipeFromXmlSource(GetArg(args, 1), GetArg(args, 2), GetArg(args, 3)) ?? "null");
            return 0;
        }

        private static string GetArg(string[] args, int nIndex)
        {
            return nIndex < args.Length ? args[nIndex] : string.Empty;
        }
    }
}
