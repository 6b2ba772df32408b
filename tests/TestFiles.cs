using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Xunit;

namespace BelneLia.BatchPlus.Xml.Tests
{
    /// <summary>
    /// The example's sample project, copied to a new folder for each test, and the host example
    /// run as a child process in its own runtime layout.
    /// </summary>
    static class TestFiles
    {
        public static readonly string BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;

        public const string StepNamespace = "http://www.belnelia.com/Batch Plus/StepDataSet";

        /// <summary>
        /// Copies the sample project and BatchML source to a new folder and returns the folder.
        /// </summary>
        public static string CopySample()
        {
            string strFolder = Path.Combine(Path.GetTempPath(), "bpxml-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strFolder);
            foreach (string strFile in Directory.GetFiles(Path.Combine(BaseDirectory, "sample")))
                File.Copy(strFile, Path.Combine(strFolder, Path.GetFileName(strFile)));
            return strFolder;
        }

        /// <summary>
        /// Runs the built host example and returns what it printed. A host that still waits
        /// after a minute, on a dialog say, is killed and fails the test.
        /// </summary>
        public static string RunHost(params string[] args)
        {
            string strHost = Path.GetFullPath(Path.Combine(BaseDirectory, "..", "..", "..", "..",
                "examples", "BatchPlusHost", "bin", "Xml", "BatchPlusHost.exe"));
            ProcessStartInfo startInfo = new ProcessStartInfo("mono",
                string.Join(" ", new[] { strHost }.Concat(args).Select(strArg => "\"" + strArg + "\"")));
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process host = Process.Start(startInfo))
            {
                Task<string> output = host.StandardOutput.ReadToEndAsync();
                Task<string> errors = host.StandardError.ReadToEndAsync();
                if (!host.WaitForExit(60000))
                {
                    host.Kill();
                    Assert.Fail("The host example did not finish.");
                }
                Assert.True(host.ExitCode == 0, errors.Result);
                return output.Result.Trim();
            }
        }

        /// <summary>
        /// The shipped source configuration, its relative style-sheet paths made absolute.
        /// </summary>
        public static XmlDocument LoadSourceConfig()
        {
            XmlDocument xmlDocConfig = new XmlDocument();
            xmlDocConfig.Load(Path.Combine(BaseDirectory, "XmlData", "XmlSourceConfig.xml"));
            foreach (XmlAttribute xmlAttrFile in xmlDocConfig.SelectNodes("//@File"))
                xmlAttrFile.Value = Path.Combine(BaseDirectory, "XmlData", xmlAttrFile.Value.Split('\\').Last());
            return xmlDocConfig;
        }

        /// <summary>
        /// Loads an XML file and returns a namespace manager in which s is the step namespace.
        /// </summary>
        public static XmlNamespaceManager Load(string strPath, XmlDocument xmlDoc)
        {
            xmlDoc.Load(strPath);
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
            nsmgr.AddNamespace("s", StepNamespace);
            return nsmgr;
        }
    }
}
