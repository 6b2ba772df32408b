using System;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Forms;
using System.Xml;

using BelneLia.BatchPlus.DataIO;
using BelneLia.BatchPlus.Common;

using ICSBDKExport;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;

namespace BelneLia.BatchPlus.Xml
{
    /// <summary>
    /// PROVIDES XML-BASED INTERFACE TO THE BATCHPLUS INTERFACE 
    /// WITH THIS, CUSTOMER CAN CREATE THEIR OWN SOURCE INTERFACE
    /// </summary>
    public class LoadXmlSource
    {
        /// <summary>
		/// "%product path%\Xml\XmlSourceConfig.xml"
		/// </summary>
		private const string SOURCE_CONFIGURATION_FILE = @"\XmlSourceConfig.xml";

        private XmlDocument m_xmlDocSourceConfig;
        private XmlNode m_xmlNodeSourceConfig;
        private XmlDocument m_xmlDocSourceData;
        private XmlDocument m_xmlDocBPData;
        private XmlDocument m_xmlDocTargetProjData;
        private XmlNamespaceManager m_nsmgr;
        private ResourceManager m_resourceManager;

        public event InsertReactEventHandler OnInsertReact;
        public event ProgressReportEventHandler OnProgressReport;
        /// <summary>
		/// Imports recipe data, specified in the source file, into a Batch Plus recipe file in the project. The Batch Plus file must exist already.
		///		1. Pre-process source, if necessary (vendor-specific routines, eg. using InteliChem).
		///		2. Transform source into BatchML, if necessary.
		///		3. Transform BatchML into Batch Plus XML.
		///		4. Update equipment and material names with equipment and material IDs.
		///		5. Apply any final post-processing. 
		///		6. Create exported step containing imported recipe.
		/// </summary>
		/// <param name="strProjectFullPath">Full path of the project file.</param>
		/// <param name="strSourceFileType">Source file type as named in the source configuration.</param>
		/// <param name="strSourceFilePath">Source file to preprocess</param>
		/// <returns>Path of the created exported step.</returns>
		public string LoadRecipeData(string strProjectFullPath, string strSourceFileType, string strSourceFilePath)
		{
			string strExportedStepPath = "";

			// Create data access objects.
			BPDataAccess objBPDataAccess = new BPDataAccess();
			DataAccess objDataAccess = new DataAccess();

			// Update progress reporting text.
			string strProgress = m_resourceManager.GetString("ProgressReadingSourceFile", CultureInfo.CurrentUICulture);
			strProgress = strProgress + Path.GetFileName(strSourceFilePath) + "...";
			RaiseProgressReportEvent(strProgress);

            #region Load source configuration
            // Load selected configuration from XmlNode.
            m_xmlNodeSourceConfig = m_xmlDocSourceConfig.SelectSingleNode("//Source[FileType/@Name = " + ToXPathLiteral(strSourceFileType) + "]");
            if (m_xmlNodeSourceConfig == null)
            {
                throw new System.ArgumentException("Invalid source configuration file");
            }
            #endregion

            // Transformations must run first. CreateStepEquipmentTable and SetVersion both look
            // for the BPStep that the transforms create in BPData.
            PerformTransformations(strSourceFilePath);

            // Now get rest of equipment information and create Step Equipment table.
            DataSet dsEquipment = new BPEquipment();
			// Equipment classes are read from the .eqm file of the same name beside the project
			// file.
			string strExistingEquipmentData = objDataAccess.GetXmlDataFromTables(Path.ChangeExtension(strProjectFullPath, ".eqm"), new string[] { "EquipmentClass" }, dsEquipment);
			CreateStepEquipmentTable(strExistingEquipmentData);

            // Set Batch Plus version and conversion date.
			SetVersion();
			RaiseProgressReportEvent(String.Empty);

			// Load project data and append to BPData.
			// The following method fails if we cannot find provided project file.
			string strProjectXmlData = objBPDataAccess.GetProjectXmlData(strProjectFullPath, false);
			// If the project returns no XML, nothing is appended and name replacement still runs
			// over the imported data.
			if (strProjectXmlData.Length > 0)
			{
				// Load DOM with XML.
				XmlDocument objXmlDocProject = new XmlDocument();
				objXmlDocProject.LoadXml(strProjectXmlData);

				// Get project node and  append to existing BPData 
				XmlNode nodeProject = objXmlDocProject.SelectSingleNode("//p:BPProject", m_nsmgr);
				if (nodeProject != null)
				{
					XmlNode xmlNode = m_xmlDocBPData.ImportNode(nodeProject, true);
					m_xmlDocBPData.DocumentElement.AppendChild(xmlNode);
				}
			}

			// Replace all references with IDs. 
			ReplaceNamesWithIDs();

			// Create and copy the exported step to the correct folder.  Copy ExportedStep Access database to folder.
			strProgress = m_resourceManager.GetString("ProgressCreatingExportedStep", CultureInfo.CurrentUICulture);
			RaiseProgressReportEvent(strProgress);

            string strExportedStepData = objBPDataAccess.ExportBPStepToXml(m_xmlDocBPData.OuterXml, false);
            // The step ID here matches the StepID value written by SetStepID.
            string strFileName = GetUniqueExportedStepFileName(strProjectFullPath, "2");
			strExportedStepPath = Path.GetDirectoryName(strProjectFullPath) + "\\" + strFileName;

            // The step is written under the project directory with the unique name chosen above.
            objBPDataAccess.SetExportedStepAccessData(strExportedStepData, strExportedStepPath);

			return strExportedStepPath;
		}

        /// <summary>
        /// Load an Xml Document from a file path given a 'file not found' exception.
        /// </summary>
        /// <param name="strFilePath">Should be a string containing file path.</param>
        /// <param name="xmlDocument">XmlDocument to load the XML file into.</param>
        public static void LoadXmlDocumentFromFilePath(string strFilePath, XmlDocument xmlDocument)
        {
            try
            {
                xmlDocument.Load(strFilePath); // this needs to be checked: the file you are loading the source configuration at this point may not exist.
            }
            catch (FileNotFoundException fnfex)
            {
                // If the policy returns true, the exception is rethrown with its stack intact.
                // Otherwise it is swallowed and the document keeps whatever it held before.
                if (ExceptionPolicy.HandleException(fnfex, BPInfo.ExceptionPolicy))
                    throw;
            }
            catch (UnauthorizedAccessException uaex)
            {
                if (ExceptionPolicy.HandleException(uaex, BPInfo.ExceptionPolicy))
                    throw;
            }
            catch (IOException ioex)
            {
                // ioex occurs when source files is located on some network share that doesn't exist
                if (ExceptionPolicy.HandleException(ioex, BPInfo.ExceptionPolicy))
                    throw;
            }
            catch (XmlException xmlex)
            {
                if (ExceptionPolicy.HandleException(xmlex, BPInfo.ExceptionPolicy))
                    throw;
            }
        }

        #region *** All sub-functions that really perform all the heavy lifting. ***

        /// <summary>
		/// Perform all transformations, import of source file into BPData.
		/// </summary>
		private void PerformTransformations(string strSourceFilePath)
		{
			// Perform the preprocessing for specific source types: Vendor specific routines.
			PreProcess(strSourceFilePath); 

			// Perform material transformations and import.
			string strProgress = m_resourceManager.GetString("ProgressReadingMaterials", CultureInfo.CurrentUICulture);
			RaiseProgressReportEvent(strProgress);
			TransformData("Material");
            
			// Perform equipment transformations and import.
			strProgress = m_resourceManager.GetString("ProgressReadingEquipment", CultureInfo.CurrentUICulture);
			RaiseProgressReportEvent(strProgress);
			TransformData("Equipment");


            // Perform Procedure-level wrapper operations.
            XmlNode procNode = m_xmlDocSourceData.SelectSingleNode("//BatchML:RecipeElement[BatchML:RecipeElementType = 'Procedure']", m_nsmgr);
            if (procNode != null)
                CreateStepNameAndImportDescription(procNode, strSourceFilePath);

			strProgress = m_resourceManager.GetString("ProgressReadingReaction", CultureInfo.CurrentUICulture);
			RaiseProgressReportEvent(strProgress);
			// HasCompleteReaction reads BPData, so it must follow the Material transform that
			// fills the reaction coefficient tables.
			if (HasCompleteReaction() && (procNode != null) & (OnInsertReact != null))
			{
                InsertReactEventArgs args = new InsertReactEventArgs();
                args.ProcedureNode = procNode;

                OnInsertReact.Invoke(this, args);

                // The handler declines by leaving OperationPosition at -1 or by leaving either
                // parent name or ID empty.
                if ((args.OperationPosition != -1) & !String.IsNullOrEmpty(args.ParentUPName) & !String.IsNullOrEmpty(args.ParentUPID))
                {
                    InsertBatchMLReactOperation(args.ParentUPID, args.OperationPosition);
                }
            }

            // The StepID attribute is set before the Recipe transform, so the transform sees it on
            // the Procedure node.
            SetStepID(procNode);

            // Perform recipe transformations.
            strProgress = m_resourceManager.GetString("ProgressReadingRecipe", CultureInfo.CurrentUICulture);
			RaiseProgressReportEvent(strProgress);
			// The Recipe transform runs last so it includes any React operation inserted above.
			TransformData("Recipe");

			RaiseProgressReportEvent(string.Empty);
		}

		/// <summary>
        /// Loads the source data according to the preprocessor named in the source configuration.
		/// </summary>
		/// <param name="strSourcePath">Source file to preprocess.</param>
		private void PreProcess(string strSourcePath)
		{
            string strTransformedData = "";
            string strPreprocessor = "";
            string strArg = "";
            // With no Preprocess element, the type stays empty and the default case loads the file
            // as is.
            XmlElement xmlElemPreprocessor = m_xmlNodeSourceConfig.SelectSingleNode("./Preprocess") as XmlElement;
            if (xmlElemPreprocessor != null)
            {
                strPreprocessor = xmlElemPreprocessor.GetAttribute("Type");
                strArg = xmlElemPreprocessor.GetAttribute("Arg");
            }

            switch (strPreprocessor)
            {
                case "IntelliChemCOM":
					// IntelliChem COM object for source files with binary Intellichem operation OLE objects.
					// Call IntelliAxp COM object to conver Intelichem binary to XML.
					try
                    {
						AXPConverterICS preprocessor = new ICSBDKExport.AXPConverterICS();
						// The path is passed by reference, so the converter may change it.
						strTransformedData = preprocessor.ConvertAXP(ref strSourcePath);
						m_xmlDocSourceData.LoadXml(strTransformedData);
					}
					catch (COMException cex)
					{
						// Throw here and let caller deal with this.  Preserve stack trace information
						if (ExceptionPolicy.HandleException(cex, BPInfo.ExceptionPolicy))
							throw;
					}
					catch (ArgumentException aex)
					{
						// Catch argument exceptions, which could occur if a malformed source path was passed in
						if (ExceptionPolicy.HandleException(aex, BPInfo.ExceptionPolicy))
							throw;
					}
					catch (XmlException xmlex)
					{
						if (ExceptionPolicy.HandleException(xmlex, BPInfo.ExceptionPolicy))
							throw;
					}
					break;

                case "XslTransformation":
                    XmlDocument sourcedoc = new XmlDocument();
                    LoadXmlDocumentFromFilePath(strSourcePath, sourcedoc);
                    // The single style sheet named by Arg is applied with no operation-mapping
                    // file.
                    strTransformedData = BPXslTransform.PerformXslTransformations(sourcedoc.OuterXml, new[] { strArg }, ""); 
					m_xmlDocSourceData.LoadXml(strTransformedData);

                    return;

                default:
					// Default case: load the source file directly
					LoadXmlDocumentFromFilePath(strSourcePath, m_xmlDocSourceData);
					break;
            }
        }

		/// <summary>
		/// Create the ImportDescription and set the step name to contain the name of the import file without extension
		/// </summary>
		private void CreateStepNameAndImportDescription(XmlNode procNode, string strSourcePath)
		{
			// Add the import description as a child element of the Recipe element
			XmlElement importDescription = m_xmlDocSourceData.CreateElement("ImportDescription");
			string strWindowsIdentity = WindowsIdentity.GetCurrent().Name;
			// The import date uses the invariant short general format, so the text does not depend
			// on the user's culture.
			string strConversionDate = DateTime.Now.ToString("g", DateTimeFormatInfo.InvariantInfo);
			importDescription.InnerText = "Source file:   " + Path.GetFileName(strSourcePath) +
				"\n\r Imported by:  " + strWindowsIdentity +
				"\n\r Import Date:  " + strConversionDate + "\n\r\n\r";
			// The description is added under the Procedure node of the source data before the
			// transforms read it.
			procNode.AppendChild(importDescription);

			// Set the step name to the filename if the step name was left empty during import.
			string strStepName = Path.GetFileNameWithoutExtension(strSourcePath);
			XmlNode nodeStepName = procNode.SelectSingleNode("./BatchML:ID", m_nsmgr);
			// The BatchML ID is replaced only when the file has a name without its extension; an
			// empty file name keeps the existing ID.
			if (nodeStepName != null && strStepName.Length > 0)
			{
				nodeStepName.InnerText = strStepName;
			}
		}

		/// <summary>
		/// Insert BatchML React operation into unit procedure at specified position.
		/// </summary>
		/// <param name="strParentUnitProcedureID"></param>
		/// <param name="iPosition"></param>
		private void InsertBatchMLReactOperation(string strParentUnitProcedureID, int iPosition)
		{
            bool blnComplete = false;

			XmlElement xmlElemOperation = CreateBatchMLReactOperation();

            try
            {
				// Get unit procedure in working directory.
				XmlNode nodeCurrentUnitProc = m_xmlDocSourceData.SelectSingleNode("//BatchML:RecipeElement[BatchML:RecipeElementType='UnitProcedure' and BatchML:ID=" + ToXPathLiteral(strParentUnitProcedureID) + "]", m_nsmgr);
				if (nodeCurrentUnitProc != null)
				{
					XmlNodeList nodeListOperations = nodeCurrentUnitProc.SelectNodes("./BatchML:RecipeElement[BatchML:RecipeElementType='Operation']", m_nsmgr);
					// iPosition is a zero-based index over the unit procedure's direct Operations,
					// as AddReactDialog lists them. The new element goes after the chosen one.
					if (nodeListOperations != null && iPosition < nodeListOperations.Count)
					{
						// Insert Intellichem operation after the operation at the specified position.
						nodeCurrentUnitProc.InsertAfter(xmlElemOperation, nodeListOperations[iPosition]);
                        blnComplete = true;
					}
				}
			}
            catch (Exception) { }

            if (!blnComplete)
            {
                string strMessage = m_resourceManager.GetString("ErrorAddingReactOperation", CultureInfo.CurrentUICulture);
                string strCaption = m_resourceManager.GetString("ErrorCaption", CultureInfo.CurrentUICulture);
                MessageBox.Show(strMessage, strCaption, MessageBoxButtons.OK,MessageBoxIcon.Warning); 
            }
		}
		
		/// <summary>
		/// Create reaction operation as an XML element
		/// </summary>
		/// <returns></returns>
		private XmlElement CreateBatchMLReactOperation()
		{
			// The element is created with no namespace, so it carries no BatchML prefix.
			XmlElement xmlElemOperation = m_xmlDocSourceData.CreateElement("RecipeElement");

			XmlElement xmlElemChild = m_xmlDocSourceData.CreateElement("Description");
			xmlElemChild.InnerText = "React";
			xmlElemOperation.AppendChild(xmlElemChild);

			xmlElemChild = m_xmlDocSourceData.CreateElement("RecipeElementType");
			xmlElemChild.InnerText = "Operation";
			xmlElemOperation.AppendChild(xmlElemChild);

			#region recipeElement/parameter
			XmlElement xmlElemParameter = m_xmlDocSourceData.CreateElement("Parameter");

			xmlElemChild = m_xmlDocSourceData.CreateElement("ID");
			xmlElemChild.InnerText = "Reaction";
			xmlElemParameter.AppendChild(xmlElemChild);

			xmlElemChild = m_xmlDocSourceData.CreateElement("ParameterType");
			xmlElemChild.InnerText = "ProcessParameter";
			xmlElemParameter.AppendChild(xmlElemChild);

			#region recipeElement/parameter/value
			XmlElement xmlElemValue = m_xmlDocSourceData.CreateElement("Value");

			xmlElemChild = m_xmlDocSourceData.CreateElement("ValueString");
			xmlElemChild.InnerText = "Imported Reaction";
			xmlElemValue.AppendChild(xmlElemChild);

			xmlElemChild = m_xmlDocSourceData.CreateElement("DataInterpretation");
			xmlElemValue.AppendChild(xmlElemChild);

			xmlElemChild = m_xmlDocSourceData.CreateElement("DataType");
			xmlElemChild.InnerText = "Long";
			xmlElemValue.AppendChild(xmlElemChild);

			xmlElemChild = m_xmlDocSourceData.CreateElement("UnitOfMeasure");
			xmlElemValue.AppendChild(xmlElemChild);

			xmlElemParameter.AppendChild(xmlElemValue);
			#endregion // recipeElement/parameter/value
			xmlElemOperation.AppendChild(xmlElemParameter);
			#endregion // recipeElement/parameter 

			return xmlElemOperation;
		}
		
		/// <summary>
		/// Transform the BatchML into Batch Plus format.
		/// Batchml is currently imported into memory as an XML document and needs to be saved before transformations.
		/// </summary>
		/// <param name="strType"></param>
		private void TransformData(string strType)
		{
			// Style sheets are applied in the order their elements appear in the configuration.
			string[] arrTransform = ReadTransformFiles(strType);

            // select operation-mapping file
            string opMappingFile = "";
            if (strType == "Recipe")
            {
                // Only the Recipe transform gets an operation-mapping file; the other types pass
                // an empty name.
                XmlElement xmlElemOperationMapping = m_xmlNodeSourceConfig.SelectSingleNode("./OperationMapping") as XmlElement;
                if (xmlElemOperationMapping != null)
                    opMappingFile = xmlElemOperationMapping.GetAttribute("File");
            }
			

			// initialize the XML document with xpath mapped code
			XmlDocument xmlDocTransformed = new XmlDocument();
			string strTransformedData = BPXslTransform.PerformXslTransformations(m_xmlDocSourceData.OuterXml, arrTransform, opMappingFile);
			// Each non-empty result is added as a new child of the BPData root; an empty result
			// adds nothing.
			if (strTransformedData.Length > 0)
			{
				xmlDocTransformed.LoadXml(strTransformedData);
				
				XmlNode xmlNodeTransformed = m_xmlDocBPData.ImportNode(xmlDocTransformed.DocumentElement, true);
				m_xmlDocBPData.DocumentElement.AppendChild(xmlNodeTransformed);
			}
		}

		/// <summary>
		/// Create Exported Step ID.
		/// </summary>
		/// <param name="procNode"></param>
		private void SetStepID(XmlNode procNode)
		{
			if (procNode != null)
			{
				// Get attributes for BatchML Procedure node.
				XmlAttributeCollection attributes = procNode.Attributes;
								
				// Step id
				XmlNode attribStepID = attributes.GetNamedItem("StepID");
				if (attribStepID == null)
				{
					// Add StepID attribute to BatchML Procedure node.
					attribStepID = m_xmlDocBPData.CreateAttribute("StepID");
					// The step ID is always "2", whether or not the attribute already existed.
					attribStepID.InnerText = "2";
					attributes.SetNamedItem(attribStepID);
				}
				else
					attribStepID.InnerText = "2";
			}
		}

        private string[] ReadTransformFiles(string strType)
		{
			// Get the Xsl nodes in Xml source file
			XmlNodeList nodeListTransform = m_xmlNodeSourceConfig.SelectNodes("./" + strType + "Transform");
			// The array is sized to the matching elements. With none, an empty array is passed on.
			string[] arrTransform = new string[nodeListTransform.Count];
			
			// Get transform file for each node
			for(int i = 0; i < nodeListTransform.Count; i++)
			{
				// Read the file path into the array.
				string strTransformFile = ((XmlElement)(nodeListTransform[i])).GetAttribute("File");
				// A missing File attribute yields an empty string in that slot.
				arrTransform[i] = strTransformFile;
			}

			return arrTransform;
		}
		
		/// <summary>
		/// Checks to see if the reaction has a valid product and educt
		/// </summary>
		/// <returns></returns>
		private bool HasCompleteReaction()
		{
			bool blnHasCompleteReaction = false;

			XmlNodeList nodeListProducts = m_xmlDocBPData.SelectNodes("//m:ReactionCoefficientTable[m:Coefficient > 0]", m_nsmgr);
			XmlNodeList nodeListEducts = m_xmlDocBPData.SelectNodes("//m:ReactionCoefficientTable[m:Coefficient < 0]", m_nsmgr);

			if (nodeListProducts != null && nodeListProducts.Count > 0 &&
				nodeListEducts != null && nodeListEducts.Count > 0)
			{
				blnHasCompleteReaction = true;
			}

			return blnHasCompleteReaction;
		}
		
		/// <summary>
		/// Creates the step equipment table, so we can maintain equipment binding 
		/// between imported material as well as recipe element values.
		/// </summary>
		/// <param name="strExistingEquipmentData"></param>
		private void CreateStepEquipmentTable(string strExistingEquipmentData)
		{
			XmlDocument xmlDocExistingEquipment = new XmlDocument();
			// The equipment XML must be well formed, or LoadXml throws before anything is
			// inserted.
			xmlDocExistingEquipment.LoadXml(strExistingEquipmentData);

			// At this point, BPData should have been created from the source import (myExceed/Intellichem types).
			XmlNode nodeBPStep = m_xmlDocBPData.SelectSingleNode("//s:BPStep", m_nsmgr);
			if (nodeBPStep != null)
			{
				// Need this hack to add Plant ID into BPStep. 
				// Find "Step" node from BPStep, and insert PlantID after it 
				XmlNode nodeStep = nodeBPStep.SelectSingleNode("./s:Step", m_nsmgr);   
				if (nodeStep != null)
				{
					XmlNode newPlantIDNode = m_xmlDocBPData.CreateNode(XmlNodeType.Element, "PlantID", "http://www.belnelia.com/Batch Plus/StepDataSet");
					newPlantIDNode.InnerText = "3"; // Hard code to Dev Lab
					// This node doesn't have PlantID node, so insert before "InputUOMSetID" 
					XmlNode InputUOMSetIDNode = nodeStep.SelectSingleNode("s:InputUOMSetID", m_nsmgr);
					// PlantID is inserted only when InputUOMSetID exists; otherwise the new node
					// is dropped.
					if (InputUOMSetIDNode != null) 
					{
						nodeStep.InsertBefore(newPlantIDNode, InputUOMSetIDNode);
					}

					newPlantIDNode = null;
					InputUOMSetIDNode = null;
				}

				//------------------------------------------------------
				// Finally insert StepEquipment into BPData.
				//------------------------------------------------------
				XmlNodeList nodeListEquipment = m_xmlDocBPData.SelectNodes("//e:ActualEquipmentCommon", m_nsmgr);
				for (int i = 0; i < nodeListEquipment.Count; i++)
				{
					XmlNode nodeEquipment = nodeListEquipment[i];

					// Create the StepEquipment Node and Add to BPData.
					XmlNode nodeStepEquipment = m_xmlDocBPData.CreateNode(XmlNodeType.Element, "StepEquipment", "http://www.belnelia.com/Batch Plus/StepDataSet");

					// Get the EquipmentClass node with corresponding ID in existing EquipmentData.
					string strEquipmentClassID = GetXMLChildNodeValue(nodeEquipment, "e:EquipmentClassID");
					// If no class matches, nodeEqCls is null and ClassName and EquipmentType come
					// out empty.
					XmlNode nodeEqCls = xmlDocExistingEquipment.SelectSingleNode("//e:EquipmentClass[e:EquipmentClassID=" + ToXPathLiteral(strEquipmentClassID) + "]", m_nsmgr); 

					// Create StepEquipmentID node and add to StepEquipment
					XmlNode nodeNew = m_xmlDocBPData.CreateNode(XmlNodeType.Element, "StepEquipmentID", "http://www.belnelia.com/Batch Plus/StepDataSet");
					// StepEquipmentID numbers from 1 in document order: the third equipment found
					// gets "3".
					nodeNew.InnerText = System.Convert.ToString(i+1, CultureInfo.InvariantCulture); 
					nodeStepEquipment.AppendChild(nodeNew);

					// StepID node
					nodeNew = m_xmlDocBPData.CreateNode(XmlNodeType.Element, "StepID", "http://www.belnelia.com/Batch Plus/StepDataSet");
					// If the Step node is missing, the StepID text is empty.
					nodeNew.InnerText = GetXMLChildNodeValue(nodeStep, "s:StepID");
					nodeStepEquipment.AppendChild(nodeNew);

					// EquipmentID node 
					nodeNew = m_xmlDocBPData.CreateNode(XmlNodeType.Element, "EquipmentID", "http://www.belnelia.com/Batch Plus/StepDataSet");
					nodeNew.InnerText = GetXMLChildNodeValue(nodeEquipment, "e:ActualEquipmentID");
					nodeStepEquipment.AppendChild(nodeNew);

					// EquipmentClassID node
					nodeNew = m_xmlDocBPData.CreateNode(XmlNodeType.Element, "EquipmentClassID", "http://www.belnelia.com/Batch Plus/StepDataSet");
					nodeNew.InnerText = strEquipmentClassID;
					nodeStepEquipment.AppendChild(nodeNew);

					// ClassName node
					nodeNew = m_xmlDocBPData.CreateNode(XmlNodeType.Element, "ClassName", "http://www.belnelia.com/Batch Plus/StepDataSet");
					nodeNew.InnerText = GetXMLChildNodeValue(nodeEqCls, "e:ClassName");
					nodeStepEquipment.AppendChild(nodeNew);

					// BPTag node
					nodeNew = m_xmlDocBPData.CreateNode(XmlNodeType.Element, "BPTag", "http://www.belnelia.com/Batch Plus/StepDataSet");
					nodeNew.InnerText = GetXMLChildNodeValue(nodeEquipment, "e:BPTag");
					nodeStepEquipment.AppendChild(nodeNew);

					// EquipmentType node
					nodeNew = m_xmlDocBPData.CreateNode(XmlNodeType.Element, "EquipmentType", "http://www.belnelia.com/Batch Plus/StepDataSet");
					nodeNew.InnerText = GetXMLChildNodeValue(nodeEqCls, "e:EquipmentType");
					nodeStepEquipment.AppendChild(nodeNew);

					// Finally add the StepEquipment to BPStep which now becomes part of BPData.
					nodeBPStep.AppendChild(nodeStepEquipment);
				}
			}
		}
		
		/// <summary>
		/// Gets the Inner text of the child node specified or an empty string.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="strChildNodeName"></param>
		/// <returns></returns>
		private string GetXMLChildNodeValue(XmlNode node, string strChildNodeName)
		{
			string strReturn = "";
			if (node != null)
			{
				// The child name is joined into a relative path, so it may carry a registered
				// prefix such as "e:".
				XmlNode nodeChildNode = node.SelectSingleNode("./" + strChildNodeName, m_nsmgr);
				if (nodeChildNode != null)
				{
					strReturn = nodeChildNode.InnerText;
				}
			}
			return strReturn;
		}

		/// <summary>
		/// substitute IDs for names by iterating through imported materials.
		/// </summary>
		private void ReplaceNamesWithIDs()
		{
			StringCollection strcolExceptNodes = new StringCollection();
			// Get Material names/IDs.
			XmlNodeList nodeList = m_xmlDocBPData.SelectNodes("//m:ActualMaterialCommon", m_nsmgr);
			if (nodeList.Count > 0)
			{
				// Material lookups run first, then reactions, then equipment. The exception list
				// is cleared between groups so each group protects only its own name element.
				strcolExceptNodes.Add("MaterialName");
				strcolExceptNodes.Add("Component");
				strcolExceptNodes.Add("StepName");
				for (int i = 0; i < nodeList.Count; i++)
				{
					XmlNode nodeMaterial = nodeList[i];
					XmlNode nodeMatName = nodeMaterial.SelectSingleNode("./m:MaterialName", m_nsmgr); 
					XmlNode nodeMatGUID = nodeMaterial.SelectSingleNode("./m:MaterialName/m:GUID", m_nsmgr);
					// InnerText joins all child text. Without removing GUID, the name read below
					// would carry the GUID text and would never equal any reference.
					nodeMatName.RemoveChild(nodeMatGUID); // to avoid Product "Xylene" and "O-Xylene" conflict, we remove "GUID"
					XmlNode nodeMatID = nodeMaterial.SelectSingleNode("./m:MaterialID", m_nsmgr);

					// Each material's name is replaced everywhere in BPData, including the project
					// node appended earlier. An earlier replacement can therefore change text that
					// a later name would have matched.
					ReplaceAllInstances(nodeMatName.InnerText, nodeMatID.InnerText, strcolExceptNodes); // Get names and IDs.
				}
			}

			// Get Reaction names/IDs.
			nodeList = m_xmlDocBPData.SelectNodes("//m:ReactionDataSetTable", m_nsmgr);
			if (nodeList.Count > 0)
			{
				strcolExceptNodes.Clear();
				strcolExceptNodes.Add("ReactionDataSetName");
				for (int i = 0; i < nodeList.Count; i++)
				{
					XmlNode nodeReaction = nodeList[i];
					XmlNode nodeReactionName = nodeReaction.SelectSingleNode("./m:ReactionDataSetName", m_nsmgr); 
					XmlNode nodeReactionID = nodeReaction.SelectSingleNode("./m:ReactionDataSetID", m_nsmgr);
					
					ReplaceAllInstances(nodeReactionName.InnerText, nodeReactionID.InnerText, strcolExceptNodes); // Get names and IDs.
				}
			}

			// Get equipment names/IDs.
			nodeList = m_xmlDocBPData.SelectNodes("//e:ActualEquipmentCommon", m_nsmgr);
			if (nodeList.Count > 0)
			{
				strcolExceptNodes.Clear();
				strcolExceptNodes.Add("BPTag");
				for (int i = 0; i < nodeList.Count; i++)
				{
					XmlNode nodeEquipment = nodeList[i];
					XmlNode nodeEquipmentTag = nodeEquipment.SelectSingleNode("./e:BPTag", m_nsmgr); 
					XmlNode nodeEquipmentID = nodeEquipment.SelectSingleNode("./e:ActualEquipmentID", m_nsmgr);
					
					ReplaceAllInstances(nodeEquipmentTag.InnerText, nodeEquipmentID.InnerText, strcolExceptNodes); // Get names and IDs.
				}
			}
		}

		/// <summary>
		/// Function iterates through all elements and attributes in BPData to find specific names and replace with IDs.
		/// </summary>
		/// <param name="strFind"></param>
		/// <param name="strReplace"></param>
		private void ReplaceAllInstances(string strFind, string strReplace, StringCollection strcolExceptNodesNamed)
		{
			// Execute the XPath Query
			string strFindLiteral = ToXPathLiteral(strFind);
			// The union selects both leaf elements and attributes whose string value equals the
			// name exactly. A parent whose only text is the name is left alone, so that only the
			// leaf holding it is replaced.
			XmlNodeList nodeList = m_xmlDocBPData.SelectNodes("(//*[not(*) and .=" + strFindLiteral + "])| (//@*[.=" + strFindLiteral + "])");
			
			for (int i = 0; i < nodeList.Count; i++)
			{
				XmlNode oNode = nodeList[i];

				// Never replace occurances of elements with tag names found in strcolExceptNodesNamed.
				if (strcolExceptNodesNamed.IndexOf(oNode.Name) == -1)
				{
					// A StringValue cannot simply take an ID as its text; it is swapped for a
					// LongValue element in the StepDataSet namespace with the ID as its text.
					if (oNode.Name == "StringValue")
					{
						// If we are in a parameter, don't just change the "StringValue" to some number, replace the entire value node.
						XmlNode nodeParent = oNode.ParentNode;

						XmlNode nodeNewValue = m_xmlDocBPData.CreateNode(XmlNodeType.Element, "LongValue", "http://www.belnelia.com/Batch Plus/StepDataSet");
						if (nodeNewValue != null)
						{
							nodeNewValue.InnerText = strReplace;
							nodeParent.ReplaceChild(nodeNewValue, oNode);
						}
					}
					else
					{
						oNode.InnerText = strReplace;  // Replace every "Mind the Gap" with ID "1" 
					}
				}
			}
		}

		/// <summary>
		/// Returns the value as an XPath string literal, quoting it safely.
		/// </summary>
		private static string ToXPathLiteral(string strValue)
		{
			if (strValue == null)
				return "''";
			if (strValue.IndexOf('\'') < 0)
				return "'" + strValue + "'";
			if (strValue.IndexOf('"') < 0)
				return "\"" + strValue + "\"";
			// When the value holds both quote kinds it is split at each apostrophe and rejoined
			// with concat, so O'Brien "x" becomes concat('O',"'",'Brien "x"'); XPath 1.0 has no
			// escape sequence inside a literal.
			return "concat('" + strValue.Replace("'", "',\"'\",'") + "')";
		}

		/// <summary>
		/// Return the next available exported step name, without breaking file name limit of 260 characters.
		/// </summary>
		/// <param name="strPath">File path including project name and extension.</param>
		/// <param name="strStepID">Exported Step ID to append to default file name</param>
		/// <returns>Unique exported step name.</returns>
		private static string GetUniqueExportedStepFileName(string strPath, string strStepID)
		{
			string uniqueStepName = "STEP_" + strStepID + ".exs";

			int stepFileCounter = 0;
			string strPrjDir = Path.GetDirectoryName(strPath);            
			
			// Count all files in dir with extension of exs and a file name that 
			//   ends with the exported step ID.
			if (Directory.Exists(strPrjDir))  // added to avoid (N)git error in Regression test.
			{
				// Any file ending in _<step ID>.exs is counted, whether or not it was made here.
				stepFileCounter = Directory.GetFiles(strPrjDir, "*_" + strStepID + ".exs").Length;
			}
                        
			if (stepFileCounter > 0)
			{
                // The pattern also matches the plain STEP_2.exs, so the count includes it: with
                // STEP_2.exs and STEP1_2.exs present the count is 2 and the new name is
                // STEP2_2.exs.
                uniqueStepName = "STEP" + stepFileCounter.ToString(CultureInfo.InvariantCulture) + "_" + strStepID + ".exs";
			}

			return uniqueStepName;
		}
        
		/// <summary>
		/// Set the requisite fields in the exported step, a la BP62.
        /// Go hunting in the XML for the first BPStep element in BPData and add appropriate information.
		/// </summary>
		private void SetVersion()
		{
			// Get "BPStep" node
			XmlNode nodeBPStep = m_xmlDocBPData.SelectSingleNode("//s:BPStep", m_nsmgr);
			if (nodeBPStep != null)
			{
				// Create node "BatchPlusVersion" which contains "BatchPlusVersion" & "ConversionDate" node
				XmlNode nodeBatchPlusVersion = m_xmlDocBPData.CreateNode(XmlNodeType.Element, "BatchPlusVersion", "http://www.belnelia.com/Batch Plus/StepDataSet");
				XmlNode nodeVersion = m_xmlDocBPData.CreateNode(XmlNodeType.Element, "BatchPlusVersion", "http://www.belnelia.com/Batch Plus/StepDataSet");
				nodeVersion.InnerText = "Version " + BPInfo.BatchPlusFileVersion;
				nodeBatchPlusVersion.AppendChild(nodeVersion);

				// Append to BPStep
				nodeVersion = m_xmlDocBPData.CreateNode(XmlNodeType.Element, "ConversionDate", "http://www.belnelia.com/Batch Plus/StepDataSet");
				// ConversionDate is parsed with the invariant culture and written in the sortable
				// "s" form yyyy-MM-ddTHH:mm:ss.
				DateTime importDateAsDateTime = Convert.ToDateTime(BPInfo.ConversionDate, CultureInfo.InvariantCulture);
				string importDate = importDateAsDateTime.ToString("s", CultureInfo.InvariantCulture);
				nodeVersion.InnerText = importDate;
				nodeBatchPlusVersion.AppendChild(nodeVersion);
				// The version block goes to the first BPStep only.
				nodeBPStep.AppendChild(nodeBatchPlusVersion);
			}
		}

		private void RaiseProgressReportEvent(string strMessage)
		{
			// Without subscribers, progress messages are dropped.
			if (OnProgressReport != null)
			{
				//Invoke an event to update progress bar by calling the event delegate
				ProgressReportEventArgs args = new ProgressReportEventArgs();

				args.ProgressString = strMessage;
				OnProgressReport.Invoke(this, args);
			}
		}

		/// <summary>
		/// Constructor.  Creates a new XmlDocument for the source configuration.
		/// </summary>
		/// <param name="xmlDocSourceConfig"></param>
		public LoadXmlSource(XmlDocument xmlDocSourceConfig)
		{
			m_xmlDocSourceConfig = xmlDocSourceConfig;
			m_xmlDocSourceData = new XmlDocument();
			m_xmlDocTargetProjData = new XmlDocument();
			m_xmlDocBPData = new XmlDocument();

			// Now add root node "BPData" to m_xmlDocBPData.
			XmlElement newRootNode = m_xmlDocBPData.CreateElement("BPData"); 
			m_xmlDocBPData.AppendChild(newRootNode);

			// Create namespace manager and define default namespaces.
			m_nsmgr = new XmlNamespaceManager(m_xmlDocBPData.NameTable);
			m_nsmgr.AddNamespace("m", "http://www.belnelia.com/Batch Plus/MaterialsDataSet");
			m_nsmgr.AddNamespace("e", "http://www.belnelia.com/Batch Plus/EquipmentDataSet");
			m_nsmgr.AddNamespace("s", "http://www.belnelia.com/Batch Plus/StepDataSet");
			m_nsmgr.AddNamespace("p", "http://www.belnelia.com/Batch Plus/ProjectDataSet");
			m_nsmgr.AddNamespace("BatchML", "http://www.wbf.org/xml/BatchML-V02");

			// The base name must match the embedded resource name, or every GetString call fails
			// at run time.
			m_resourceManager = new ResourceManager("BelneLia.BatchPlus.Xml.XmlInterface", Assembly.GetExecutingAssembly());
		}
        #endregion
    }
}
