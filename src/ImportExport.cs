/*
 * Exposes step export and recipe import to COM clients. SaveStepToXml writes a step file's XML as
 * BPDataAccess returns it. SaveStepToBatchML combines the project, materials, equipment and step
 * files from the step's folder and transforms them to BatchML with an XSLT. It then decompresses
 * marked strings and turns Manufacturing Variables comments into parameters before saving.
 * LoadRecipeFromXmlSource reads the source configuration, asks the user for a source when none is
 * given, and runs a LoadXmlSource import whose events drive the progress dialog and the
 * AddReactDialog placement prompt. Caught exceptions go to the Enterprise Library exception policy
 * and are rethrown only when the policy asks for it.
 */
using System;
using System.Linq;
using System.Resources;
using System.Xml;
using System.Reflection;
using System.Globalization;
using System.Windows.Forms;
using BelneLia.BatchPlus.Common;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using BelneLia.BatchPlus.DataIO;

namespace BelneLia.BatchPlus.Xml
{
   /// <summary>
   /// ComVisible together with a fixed Guid keeps the class identity stable for the COM clients
   /// that create it.
   /// </summary>
   [System.Runtime.InteropServices.ComVisible(true)]
   [System.Runtime.InteropServices.Guid("ad29e773-8f3f-38c8-81b4-c3a7d042454e")]
    public class ImportExport : IImportExport
    {
        /// <summary>
        /// This name is appended directly to Application.StartupPath, which has no trailing
        /// separator, so it carries its own leading backslash.
        /// </summary>
        private const string SOURCE_CONFIGURATION_FILE = @"\XmlSourceConfig.xml";

        private ResourceManager m_resourceManager;
        /// <summary>
        /// LoadRecipeFromXmlSource shows this dialog, and ImportManager_OnProgressReport updates it
        /// while an import runs.
        /// </summary>
        private ProgressDialog m_dlgProgress;

        /// <summary>
        /// The progress dialog is created here. LoadRecipeFromXmlSource disposes it after each
        /// import and makes a new one for the next import on this instance.
        /// </summary>
        public ImportExport()
        {
            m_resourceManager = new ResourceManager("BelneLia.BatchPlus.Xml.XmlInterface", Assembly.GetExecutingAssembly());
            string strProgressCaption = m_resourceManager.GetString("ProgressCaption", CultureInfo.CurrentUICulture);
            m_dlgProgress = new ProgressDialog(strProgressCaption);
        }

        /// <summary>
        /// Returns false only when no target path is given and the user cancels the save dialog.
        /// Otherwise it returns true whenever no exception escapes, including when the policy
        /// absorbs a write error.
        /// </summary>
        public bool SaveStepToXml(string stepFilePath, string targetFilePath)
        {
            // Make sure target file path is specified.  If it's empty, ask user to specify it.
            string strTargetXmlFilePath = string.Empty;

            if (!string.IsNullOrEmpty(targetFilePath))
                strTargetXmlFilePath = targetFilePath;
            else
            {
                // Ask for file name
                strTargetXmlFilePath = GetTargetXmlFilePath();
                if (string.IsNullOrEmpty(strTargetXmlFilePath))
                    return false;
            }

            // generate xml data
            string strOperationFilename = string.Empty;

            // If the policy absorbs the exception, strOperationFilename stays empty and is still
            // passed to GetStepXmlData.
            try
            {
                // Operation file should have the same filename as step file but different extension
                strOperationFilename = System.IO.Path.ChangeExtension(stepFilePath, ".stp");
            }
            catch (ArgumentException ex)
            {
                // HandleException returns true when the configured policy asks for a rethrow. The
                // bare throw keeps the original stack trace.
                if (ExceptionPolicy.HandleException(ex, BPInfo.ExceptionPolicy))
                {
                    throw;
                }
            }
            finally
            {
            }

            BPDataAccess daStepIO = new BPDataAccess();
            string strXmlData = daStepIO.GetStepXmlData(strOperationFilename, true);

            // save into xml file
            try
            {
                // File.CreateText creates the target or overwrites an existing one, and the using
                // block closes the file even when Write fails.
                using (System.IO.StreamWriter streamWriter = System.IO.File.CreateText(strTargetXmlFilePath))
                {
                    streamWriter.Write(strXmlData);
                }
            }
            catch (System.UnauthorizedAccessException ex)
            {
                if (ExceptionPolicy.HandleException(ex, BPInfo.ExceptionPolicy))
                {
                    throw;
                }
            }
            catch (ArgumentException ex)
            {
                if (ExceptionPolicy.HandleException(ex, BPInfo.ExceptionPolicy))
                {
                    throw;
                }
            }
            catch (System.IO.PathTooLongException ex)
            {
                if (ExceptionPolicy.HandleException(ex, BPInfo.ExceptionPolicy))
                {
                    throw;
                }
            }
            finally
            {
            }

            return true;
        }

        /// <summary>
        /// Returns false when the save dialog is cancelled or when no .prj file exists in the step
        /// file's folder. For example, a step file Mix.stp in a folder that also holds Plant.prj
        /// leads to reading Plant.prj, Plant.mtl, Plant.eqm and Mix.stp from that folder.
        /// </summary>
        public bool SaveStepToBatchML(string stepFilePath, string targetFilePath)
        {
            // Make sure target file path is specified.  If it's empty, ask user to specify it.
            string strTargetXmlFilePath = string.Empty;

            if (!string.IsNullOrEmpty(targetFilePath))
                strTargetXmlFilePath = targetFilePath;
            else
            {
                // Ask for file name
                strTargetXmlFilePath = GetTargetXmlFilePath();
                if (string.IsNullOrEmpty(strTargetXmlFilePath))
                    return false;
            }

            string strProjectDirectory = string.Empty;
            try
            {
                // Project files should be in same directory as step file
                strProjectDirectory = System.IO.Path.GetDirectoryName(stepFilePath);
            }
            catch (System.ArgumentException ex)
            {
                if (ExceptionPolicy.HandleException(ex, BPInfo.ExceptionPolicy))
                {
                    throw;
                }
            }
            finally
            {
            }
            // When the folder holds several .prj files, the first entry returned by GetFiles is
            // used, and that order is not defined.
            string[] strProjectFiles = System.IO.Directory.GetFiles(strProjectDirectory, "*.prj");
            string strProjectFileBaseName = string.Empty;
            if (strProjectFiles.Length != 0)
                strProjectFileBaseName = System.IO.Path.GetFileNameWithoutExtension(strProjectFiles[0]);
            else
                // Shouldn't happen, but return false just in case
                return false;

            string strProjectFilePath = strProjectDirectory + @"\" + strProjectFileBaseName + ".prj";
            string strMaterialsFilePath = strProjectDirectory + @"\" + strProjectFileBaseName + ".mtl";
            string strEquipmentFilePath = strProjectDirectory + @"\" + strProjectFileBaseName + ".eqm";
            string strOperationFilePath = System.IO.Path.ChangeExtension(stepFilePath, ".stp");
            // Build array of filepaths and get XML data
            string[] strFilePaths = {strProjectFilePath, strMaterialsFilePath, strEquipmentFilePath, strOperationFilePath};
            BPDataAccess daStepIO = new BPDataAccess();
            string strPlusXmlData = daStepIO.GetBatchPlusXmlData(strFilePaths, true);

            // BPXslTransform resolves this relative path against the application's startup folder,
            // not the step file's folder.
            string[] strXslFilePaths = { @"..\XmlData\BatchPlusToBatchML.xslt" };
            string strOutput = BPXslTransform.PerformXslTransformations(strPlusXmlData, strXslFilePaths, string.Empty);


            XmlDocument outputDoc = new XmlDocument();
            // LoadXml throws XmlException if the transform output is not well-formed, and this
            // method does not catch it.
            outputDoc.LoadXml(strOutput);

            // Decompression runs first so that a comment stored compressed is plain XML text by
            // the time ExtractManufacturingVariables parses it.
            DecompressComments(outputDoc);
            // Unprefixed XPath names match only elements in no namespace, so this query finds
            // comments only where the transform wrote Parameter and ID without a namespace. The
            // elements added later are created the same way.
            XmlNodeList commentParameters = outputDoc.SelectNodes("//Parameter[ID='Comment_CommentText']");
            // The list is copied first, as extraction removes comment parameters from the document.
            foreach (XmlNode commentParameter in commentParameters.Cast<XmlNode>().ToList())
            {
                ExtractManufacturingVariables(outputDoc, commentParameter);
            }
            // Save overwrites any existing file at the target path.
            outputDoc.Save(strTargetXmlFilePath);
            return true;
        }

        /// <summary>
        /// Returns null when the user cancels source selection, and otherwise the string produced
        /// by LoadRecipeData. The dialog is skipped only when both sourceFileType and
        /// sourceFilePath are non-empty; if either is missing, the dialog supplies both.
        /// </summary>
        public string LoadRecipeFromXmlSource(string projectPath, string sourceFilePath, string sourceFileType)
        {
            // load XML source configuration info
            string sourceFileConfiguration = System.Windows.Forms.Application.StartupPath 
                + SOURCE_CONFIGURATION_FILE;
            XmlDocument xmlDocConfig = new XmlDocument();
            LoadXmlSource.LoadXmlDocumentFromFilePath(sourceFileConfiguration, xmlDocConfig);

            // if source type is not specified, pop up a dialog to get input from user
            if ((string.IsNullOrEmpty(sourceFileType)) ||
                (string.IsNullOrEmpty(sourceFilePath)))
            {
                sourceFilePath = GetSourceTypeAndFileFromDialog(xmlDocConfig, ref sourceFileType);
                if (sourceFilePath == "")
                {
                    // cancel button hit. Return a null string.
                    return null;
                }
            }

            string strXmlOutput = string.Empty;

            // Each call makes a new manager with new event subscriptions, so handlers from earlier
            // imports are not attached to it.
            LoadXmlSource lxsImportManager = new LoadXmlSource(xmlDocConfig);
            // hook up event handler for InsertReact from the import manager
            lxsImportManager.OnInsertReact +=
                new InsertReactEventHandler(this.ImportManager_OnInsertReact);

            // hook up event handler for Progress Reporting
            lxsImportManager.OnProgressReport +=
                new ProgressReportEventHandler(this.ImportManager_OnProgressReport);

            string strProgressCaption = m_resourceManager.GetString("ProgressCaption", CultureInfo.CurrentUICulture);
            // The previous import on this instance disposed the dialog, so a later call needs a
            // fresh one.
            if (m_dlgProgress.IsDisposed)
                m_dlgProgress = new ProgressDialog(strProgressCaption);
            m_dlgProgress.ResetProgressBar(0, 8, 1, strProgressCaption);
            m_dlgProgress.Show();
            // create project document
            try
            {
                strXmlOutput = lxsImportManager.LoadRecipeData(projectPath, sourceFileType, sourceFilePath);
            }
            finally
            {
                // The finally block hides and disposes the dialog even when LoadRecipeData throws,
                // and the exception still reaches the caller.
                m_dlgProgress.Hide();
                m_dlgProgress.Dispose();
            }

            return strXmlOutput;
        }
        // display the dialog box for the user to select the recipe location in the Unit Procedure.
        public void ImportManager_OnInsertReact(Object sender, InsertReactEventArgs args)
        {
            // Without a procedure node there is nothing to show, so args keep the values the
            // sender gave them, which default to empty strings and position 0.
            if (args.ProcedureNode == null)
            {
                return;
            }

            // show Add Reaction Dialog
            AddReactDialog dlgAddReact = new AddReactDialog(args.ProcedureNode);
            // Values are copied back only on OK; after Cancel or closing the window, args stay as
            // they were.
            if (dlgAddReact.ShowDialog() == DialogResult.OK)
            {
                args.ParentUPName = dlgAddReact.UnitProcedureName;
                args.OperationPosition = dlgAddReact.OperationPosition;
                args.ParentUPID = dlgAddReact.UnitProcedureID;
            }
            dlgAddReact.Dispose();
        }

        public void ImportManager_OnProgressReport(Object sender, ProgressReportEventArgs args)
        {
            // A null or empty string keeps the current label text, but the bar still advances one
            // step for every report.
            if (!string.IsNullOrEmpty(args.ProgressString))
                m_dlgProgress.LabelText = args.ProgressString;
            m_dlgProgress.StepProgressBar();
        }
        /// <summary>
        /// Returns an empty string when the user cancels, and both save methods then return false.
        /// </summary>
        private string GetTargetXmlFilePath()
        {
            SaveFileDialog sdlgXmlTarget = new SaveFileDialog();
            sdlgXmlTarget.Filter = "xml files (*.xml)|*.xml|All files (*.*)|*.*";

            if (sdlgXmlTarget.ShowDialog() == DialogResult.OK)
                return sdlgXmlTarget.FileName;
            else
                return string.Empty;
        }
        /// <summary>
        /// Replaces the text of each element whose string value starts with the marker prefix with
        /// its decompressed form. A COMException or ArgumentException for one element goes to the
        /// policy with its result ignored, so that element keeps its compressed text and the loop
        /// moves on.
        /// </summary>
        private void DecompressComments(XmlDocument outputDoc)
        {
            // Find compressed strings and replace them with their decompressed text
            XmlNodeList compressedStringElements = null;
            try
            {
                // The text() test leaves out elements that have no direct text child, such as a
                // parent whose string value begins with the marker only through a child element.
                compressedStringElements = outputDoc.SelectNodes("//*[text() and starts-with(., '@UYX<C51FBICF')]");
            }
            catch (System.Xml.XPath.XPathException ex)
            {
                if (ExceptionPolicy.HandleException(ex, BPInfo.ExceptionPolicy))
                {
                    throw;
                }
            }
            finally
            {
            }

            StringCompressor strComp = new StringCompressor();
            foreach (XmlNode compressedStringElement in compressedStringElements)
            {
                try
                {
                    compressedStringElement.InnerText = strComp.DecompressString(compressedStringElement.InnerText);
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    ExceptionPolicy.HandleException(ex, BPInfo.ExceptionPolicy);
                }
                catch (ArgumentException ex)
                {
                    ExceptionPolicy.HandleException(ex, BPInfo.ExceptionPolicy);
                }
                finally
                {
                }
            }
        }
        /// <summary>
        /// Expands one comment parameter whose nearest preceding CommentTypeID sibling reads
        /// "Manufacturing Variables", and leaves other comments untouched. The comment text is
        /// parsed as XML, and each Variable with non-empty Name, Value and DataType becomes a
        /// ProcessParameter appended at the end of the same parent. The comment parameter and its
        /// CommentTypeID parameter are then removed.
        /// </summary>
        private void ExtractManufacturingVariables(XmlDocument outputDoc, XmlNode commentParameter)
        {
            // On the reverse preceding-sibling axis, [1] picks the closest preceding match, so
            // each comment pairs with the type parameter just before it.
            XmlNode commentTypeNode = commentParameter.SelectSingleNode("preceding-sibling::Parameter[ID='Comment_CommentTypeID'][1]/Value/ValueString");
            if (commentTypeNode != null && commentTypeNode.InnerText == "Manufacturing Variables")
            {

                XmlNode commentNode = commentParameter.SelectSingleNode("./Value/ValueString");
                if (commentNode != null)
                {

                    //  Get Manufacturing Variables and add new parameters.  The comment node is nested inside a parameter so the XST doesn't
                    // understand the structure...it replaces the parameter with the comment text.
                    try
                    {
                        XmlDocument commentDoc = new XmlDocument();
                        // If the text is not well-formed XML, this throws before anything is added
                        // or removed, so a comment whose exception the policy absorbs stays in the
                        // document unchanged.
                        commentDoc.LoadXml(commentNode.InnerText);

                        // Later, commentTypeNode.ParentNode.ParentNode is the whole CommentTypeID
                        // Parameter, two levels above its ValueString. As a sibling under
                        // parentNode, RemoveChild accepts it.
                        XmlNode parentNode = commentParameter.ParentNode;

                        XmlNodeList mvList = commentDoc.SelectNodes("//Variable");
                        foreach (XmlElement mv in mvList)
                        {
                            string strMVName = mv.GetAttribute("Name");
                            string strMVValue = mv.GetAttribute("Value");
                            string strMVUnits = mv.GetAttribute("UOM");
                            string strMVDatatype = mv.GetAttribute("DataType");
                            // For example, a Variable with Name "Speed", Value "100", UOM "rpm"
                            // and DataType "Integer" becomes Parameter ID Speed with ParameterType
                            // ProcessParameter, and its Value holds ValueString 100,
                            // DataInterpretation Constant, DataType Integer and UnitOfMeasure rpm.
                            if (strMVName.Length != 0 && strMVValue.Length != 0 && strMVDatatype.Length != 0)
                            {
                                XmlNode parameter = outputDoc.CreateElement("Parameter");
                                parentNode.AppendChild(parameter);
                                XmlNode child = outputDoc.CreateElement("ID");
                                child.InnerText = strMVName;
                                parameter.AppendChild(child);
                                child = outputDoc.CreateElement("ParameterType");
                                child.InnerText = "ProcessParameter";
                                parameter.AppendChild(child);
                                child = outputDoc.CreateElement("Value");
                                parameter.AppendChild(child);
                                XmlNode valueChild = outputDoc.CreateElement("ValueString");
                                valueChild.InnerText = strMVValue;
                                child.AppendChild(valueChild);
                                valueChild = outputDoc.CreateElement("DataInterpretation");
                                valueChild.InnerText = "Constant";
                                child.AppendChild(valueChild);
                                valueChild = outputDoc.CreateElement("DataType");
                                valueChild.InnerText = strMVDatatype;
                                child.AppendChild(valueChild);
                                valueChild = outputDoc.CreateElement("UnitOfMeasure");
                                // GetAttribute returns an empty string, not null, for a missing
                                // attribute, so UnitOfMeasure is always added and is empty when no
                                // UOM is given.
                                if (strMVUnits != null)
                                    valueChild.InnerText = strMVUnits;
                                child.AppendChild(valueChild);
                            }
                        }

                        // Remove the comment
                        parentNode.RemoveChild(commentParameter);
                        // Remove the CommentType
                        parentNode.RemoveChild(commentTypeNode.ParentNode.ParentNode);
                    }
                    catch (System.Xml.XmlException ex)
                    {
                        if (ExceptionPolicy.HandleException(ex, BPInfo.ExceptionPolicy))
                        {
                            throw;
                        }
                    }
                    finally
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Offers every FileType element in the configuration, at any depth. On OK it sets
        /// strSourceFileType and returns the chosen path; on cancel it returns an empty string and
        /// leaves strSourceFileType unchanged.
        /// </summary>
        private string GetSourceTypeAndFileFromDialog(XmlDocument xmlDocSourceConfig, ref string strSourceFileType)
        {
            string strSourceFilePath = string.Empty;
            XmlNodeList sourceFileTypeNodeList = xmlDocSourceConfig.SelectNodes("//FileType");
            SourceFileDialog dlgSourceFile = new SourceFileDialog(sourceFileTypeNodeList);
            if (dlgSourceFile.ShowDialog() == DialogResult.OK)
            {
                strSourceFileType = dlgSourceFile.SelectedFileType;
                strSourceFilePath = dlgSourceFile.SelectFilePath;
            }
            dlgSourceFile.Dispose();
            return strSourceFilePath;
        }
    }
}
