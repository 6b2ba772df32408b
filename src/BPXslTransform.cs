using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using BelneLia.BatchPlus.Common;

namespace BelneLia.BatchPlus.Xml
{
    sealed public class BPXslTransform
    {
        /// <summary>
        /// Private so the type is used only through its static methods.
        /// </summary>
        private BPXslTransform()
        {
        }

        /// <summary>
        /// This function Performs a sequence list of XSL Transformation
        /// </summary>
        /// <param name="sourceXml"></param>
        /// <param name="orderedXslFileList"></param>
        /// <param name="mappingFilePath"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">When sourceXml or orderedXslFileList or xslArg is null</exception>
        /// <exception cref="System.IO.FileNotFoundException">When file name from orderedXslFileList doesn't exist</exception>
        /// <exception cref="System.UriFormatException">When the URI extracted from orderedXslFileList is invalid</exception>
        /// <exception cref="System.Xml.Xsl.XsltCompileException">When there are errors in the XSL file</exception>
        /// <exception cref="System.Xml.Xsl.XsltException">When there are errors during XSL transformation</exception>
        /// <exception cref="System.Xml.XmlException">When there are errors in the source string</exception>
        /// <exception cref="System.Security.SecurityException">When the caller doesn’t have appropriate permissions</exception>
        public static string PerformXslTransformations(string sourceXml, string[] orderedXslFileList, string mappingFilePath)
        {
            XmlReader sourceReader = null;
            string finalXml = string.Empty;

            try
            {
                // The reader parses lazily, so malformed source XML surfaces as XmlException from
                // the first Transform call, not here.
                sourceReader = XmlReader.Create(new StringReader(sourceXml));
            }
            catch (FileNotFoundException e)
            {
                // HandleException returns true when the configured policy asks for a rethrow, and
                // throw; keeps the original stack trace. Otherwise the exception is swallowed and
                // execution continues. The same pattern applies to every catch block in this
                // class.
                if (ExceptionPolicy.HandleException(e, BPInfo.ExceptionPolicy))
                {
                    throw;
                }
            }
            //Exception has been thrown when the URI is a bad one: Empty, half empty....
            catch (UriFormatException e)
            {
                if (ExceptionPolicy.HandleException(e, BPInfo.ExceptionPolicy))
                {
                    throw;
                }
            }
            catch (System.Security.SecurityException e)
            {
                if (ExceptionPolicy.HandleException(e, BPInfo.ExceptionPolicy))
                {
                    throw;
                }

            }

            //Create the XmlUrlResolver
            XmlUrlResolver resolver = new XmlUrlResolver();

            //Create the context for passing values from caller to XSL
            XsltArgumentList xslArg = new XsltArgumentList();
            // With an empty list the mapping file is never opened, and the method returns
            // string.Empty without reading the source.
            if (orderedXslFileList.Length > 0)
            {
                PreprocessXslTransformations(mappingFilePath, xslArg);
            }

            //Do transformation using all XSLs in the list one by one
            foreach (string xslFile in orderedXslFileList)
            {
                //Create the Compiled Transform and load the XSL file.
                //The enableDebug option is set to true to allow the debug information to get generated.
                XslCompiledTransform xTransform = new XslCompiledTransform(true);

                //If the specified XSL file path is a Relative path, resolve it!
                string xslFilePath = ResolveXslFilePath(xslFile);

                //Set up the XsltSetting
                XsltSettings myXSettings = new XsltSettings(true, true);

                try
                {
                    // XsltSettings(true, true) enables the document() function and embedded script
                    // blocks. The resolver is also used for xsl:include and xsl:import.
                    xTransform.Load(xslFilePath, myXSettings, resolver);
                }
                //When there are errors in the XSLT file
                catch (XsltCompileException e)
                {
                    if (ExceptionPolicy.HandleException(e, BPInfo.ExceptionPolicy))
                    {
                        throw;
                    }
                }
                catch (System.Security.SecurityException e)
                {
                    if (ExceptionPolicy.HandleException(e, BPInfo.ExceptionPolicy))
                    {
                        throw;
                    }
                }

                StringBuilder strBuilder = new StringBuilder();
                XmlWriter xmlWriter = XmlWriter.Create(strBuilder);

                try
                {
                    // Every stage gets the same xslArg, so the extension objects and the
                    // OperationMappingFile parameter are shared by all stylesheets.
                    xTransform.Transform(sourceReader, xslArg, xmlWriter, resolver);
                }
                    //When there are errors in the XSLT file during processing.
                    //This happens when template has been developed incorrectly.
                catch (XsltException e)
                {
                    if (ExceptionPolicy.HandleException(e, BPInfo.ExceptionPolicy))
                    {
                        throw;
                    }
                }
                //When all the params required aren't passed by the calling application
                catch (XmlException e)
                {
                    if (ExceptionPolicy.HandleException(e, BPInfo.ExceptionPolicy))
                    {
                        throw;
                    }
                }

                //End of Transform XML String
                sourceReader = XmlReader.Create(new StringReader(strBuilder.ToString()));
                // Each stage's output is the next stage's input. For [a.xsl, b.xsl], b.xsl reads
                // the result of a.xsl, and only the result of b.xsl is returned.
                finalXml = strBuilder.ToString();
            } //end of looping of XSL files
            return finalXml;
        }

        /// <summary>
        /// Resolve the Xsl file path accordingly
        /// </summary>
        /// <param name="xslFilePath"></param>
        /// <returns>Reslove Xsl file path</returns>
        internal static string ResolveXslFilePath(string xslFilePath)
        {
            // Relative paths are resolved against the executable's folder, not the current
            // directory. For example, StartupPath C:\App with ..\x.xsl gives C:\x.xsl.
            string resultPath = "";
            bool isRooted = false;
            try
            {
                // IsPathRooted throws ArgumentException for invalid path characters. If the policy
                // swallows it, the path is treated as relative.
                isRooted = Path.IsPathRooted(xslFilePath);
            }
            catch (ArgumentException ae)
            {
                if (ExceptionPolicy.HandleException(ae, BPInfo.ExceptionPolicy))
                {
                    throw;
                }
            }
            //If this is Relative Path (e.g. information.xsl, then try to resolve its full path
            if (!isRooted)
            {
                //Create the Compiled Transform and load the XSL file with a relative path based
                //on this application path.
                resultPath = Path.GetFullPath(Application.StartupPath + "\\" + xslFilePath);
            }
            else
            {
                // Rooted paths, including drive-relative ones such as \x.xsl, are returned
                // unchanged.
                resultPath = xslFilePath;
            }
            return resultPath;
        }

        /// <summary>
        /// Create input paramters as eed by the ICS-B.atch Explorer Pre-TransformTo* methods.
        /// </summary>
        /// <param name="mappingFilePath"></param>
        /// <param name="xslArg"></param>
        private static void PreprocessXslTransformations(string mappingFilePath, XsltArgumentList xslArg)
        {
            // These namespace URIs must match the ones the stylesheets declare for their extension
            // calls. If the policy swallows an exception, xslArg keeps only what was added before
            // it.
            try
            {
                //Add Extension Object for doing the name and value mapping
                //1. Creates the helper from the given mapping file
                TransformHelper transHelper = new TransformHelper(mappingFilePath);
                //2. Add the helper as the extension object, the first parameter is namespace
                //and should match the namespace specified in the namespace.
                xslArg.AddExtensionObject("urn:TransformHelper", transHelper);

                //Specify the pass-in parameters
                UniqueIdGenerator idManager = new UniqueIdGenerator();
                // New generator and compressor instances are created for each call, so no state
                // carries over between calls to PerformXslTransformations.
                xslArg.AddExtensionObject("urn:IDGenerator", idManager);
                StringCompressor compressor = new StringCompressor();
                xslArg.AddExtensionObject("urn:StringCompress", compressor);

                //Identifies the aml mapping file
                xslArg.AddParam("OperationMappingFile", "", mappingFilePath);
            }
            catch (System.Security.SecurityException e)
            {
                if (ExceptionPolicy.HandleException(e, BPInfo.ExceptionPolicy))
                {
                    throw;
                }
            }
            //This occurs when file name isn't entered correctly
            catch (ArgumentException e)
            {
                if (ExceptionPolicy.HandleException(e, BPInfo.ExceptionPolicy))
                {
                    throw;
                }

            }
            catch (COMException e)
            {
                if (ExceptionPolicy.HandleException(e, BPInfo.ExceptionPolicy))
                {
                    throw;
                }

            }
            catch (FileNotFoundException e)
            {
                if (ExceptionPolicy.HandleException(e, BPInfo.ExceptionPolicy))
                {
                    throw;
                }

            }
        }
    }
}
