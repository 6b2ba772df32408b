/*
 * Tests the import side in three ways: LoadRecipeFromXmlSource through the BatchPlusHost program,
 * LoadXmlSource.LoadRecipeData directly with a source configuration that a test may edit first,
 * and AddReactDialog on its own. Each import reads Esterification.xml and writes an exported step
 * file beside Plant.prj. A first import into the folder names that file STEP_2.exs, and a second
 * names it STEP1_2.exs. A handler on OnInsertReact answers where a React operation goes: filling
 * in its arguments inserts one, while leaving them as they are inserts none.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace BelneLia.BatchPlus.Xml.Tests
{
    public class ImportTests
    {
        /// <summary>
        /// Passed as the source type; the preprocessing test shows that this type is matched
        /// against a FileType's Name in the configuration.
        /// </summary>
        private const string SOURCE_TYPE = "Symyx Exported File";

        private static string[] GetOperationNames(XmlDocument xmlDocStep, XmlNamespaceManager nsmgr)
        {
            // Keeps document order, so the tests compare the sequence of operations and not just
            // the set of names.
            return xmlDocStep.SelectNodes("//s:StepOperation/s:OperationName", nsmgr).Cast<XmlNode>().Select(node => node.InnerText).ToArray();
        }

        [Fact]
        public void LoadRecipeFromXmlSource_WritesTheExportedStepWithIDsForNames()
        {
            string strFolder = TestFiles.CopySample();
            string strSource = Path.Combine(strFolder, "Esterification.xml");
            // Without educts the reaction is not complete, so no React dialog waits.
            XmlDocument xmlDocSource = new XmlDocument();
            xmlDocSource.Load(strSource);
            // local-name() matches the BatchML elements without binding their namespace, and
            // [*='Educt'] picks each Parameter that has a child whose text is Educt.
            foreach (XmlNode educt in xmlDocSource.SelectNodes("//*[local-name()='Parameter'][*='Educt']"))
                educt.ParentNode.RemoveChild(educt);
            xmlDocSource.Save(strSource);

            // The host prints the path of the exported step that LoadRecipeFromXmlSource returns.
            string strStepPath = TestFiles.RunHost("LoadRecipeFromXmlSource", Path.Combine(strFolder, "Plant.prj"), strSource, SOURCE_TYPE);

            // Backslashes in the printed path become slashes before it is compared with the path
            // that Path.Combine builds.
            Assert.Equal(Path.Combine(strFolder, "STEP_2.exs"), strStepPath.Replace('\\', '/'));
            XmlDocument xmlDocStep = new XmlDocument();
            XmlNamespaceManager nsmgr = TestFiles.Load(Path.Combine(strFolder, "STEP_2.exs"), xmlDocStep);
            Assert.Equal(new[] { "Add", "Add", "Heat to Temperature", "Filter" }, GetOperationNames(xmlDocStep, nsmgr));
            // No StringValue holds either molecule name; instead, as the next line checks, both
            // MoleculeName parameters carry a positive LongValue.
            Assert.Empty(xmlDocStep.SelectNodes("//s:StringValue[.='Ethanol' or .='Acetic Acid']", nsmgr));
            Assert.Equal(2, xmlDocStep.SelectNodes("//s:OperationParameter[s:ParameterName='MoleculeName']/s:LongValue[. > 0]", nsmgr).Count);
            XmlNode reactor = xmlDocStep.SelectSingleNode("//s:StepEquipment[s:BPTag='R-101']", nsmgr);
            // The reactor row's StepID, EquipmentClassID, ClassName and EquipmentType, joined with
            // spaces in that order, must read 2 1 Reactor Vessel.
            Assert.Equal("2 1 Reactor Vessel", string.Join(" ", new[] { "StepID", "EquipmentClassID", "ClassName", "EquipmentType" }
                .Select(strName => reactor.SelectSingleNode("s:" + strName, nsmgr).InnerText)));
            // The Esterification unit procedure must point at the same EquipmentID as the R-101
            // row, which ties the two rows together.
            Assert.Equal(reactor.SelectSingleNode("s:EquipmentID", nsmgr).InnerText,
                xmlDocStep.SelectSingleNode("//s:StepUnitProcedure[s:Description='Esterification']/s:EquipmentID", nsmgr).InnerText);
            Assert.Equal(2, xmlDocStep.SelectNodes("//s:StepEquipment", nsmgr).Count);
            // The nested BatchPlusVersion element, inside the outer one of the same name, holds
            // text that begins with Version.
            Assert.StartsWith("Version ", xmlDocStep.SelectSingleNode("//s:BatchPlusVersion/s:BatchPlusVersion", nsmgr).InnerText);
            // Reads the PlantID that comes before InputUOMSetID in Step and expects it to be 3.
            Assert.Equal("3", xmlDocStep.SelectSingleNode("//s:Step/s:InputUOMSetID/preceding-sibling::s:PlantID", nsmgr).InnerText);
        }

        [Fact]
        public void LoadRecipeData_InsertsReactAfterTheChosenOperation()
        {
            string strFolder = TestFiles.CopySample();
            LoadXmlSource import = new LoadXmlSource(TestFiles.LoadSourceConfig());
            import.OnInsertReact += delegate (object sender, InsertReactEventArgs args)
            {
                // OperationPosition is zero-based, so 1 is the second Add and React goes after it:
                // the operations become Add, Add, React, and React takes Position 3.
                args.ParentUPName = "Esterification";
                args.ParentUPID = "UP1";
                args.OperationPosition = 1;
            };

            import.LoadRecipeData(Path.Combine(strFolder, "Plant.prj"), SOURCE_TYPE, Path.Combine(strFolder, "Esterification.xml"));

            XmlDocument xmlDocStep = new XmlDocument();
            XmlNamespaceManager nsmgr = TestFiles.Load(Path.Combine(strFolder, "STEP_2.exs"), xmlDocStep);
            Assert.Equal(new[] { "Add", "Add", "React", "Heat to Temperature", "Filter" }, GetOperationNames(xmlDocStep, nsmgr));
            Assert.Equal("3", xmlDocStep.SelectSingleNode("//s:StepOperation[s:OperationName='React']/s:Position", nsmgr).InnerText);
            XmlNode reaction = xmlDocStep.SelectSingleNode("//s:OperationParameter[s:ParameterName='Reaction']", nsmgr);
            Assert.Null(reaction.SelectSingleNode("s:StringValue", nsmgr));
            Assert.True(int.Parse(reaction.SelectSingleNode("s:LongValue", nsmgr).InnerText) > 0);
        }

        [Fact]
        public void LoadRecipeData_DeclinedReact_InsertsNothing()
        {
            string strFolder = TestFiles.CopySample();
            // Captures the event's procedure node to prove that the event fired; the handler sets
            // no position, which declines the React.
            XmlNode procedureNode = null;
            LoadXmlSource import = new LoadXmlSource(TestFiles.LoadSourceConfig());
            import.OnInsertReact += delegate (object sender, InsertReactEventArgs args) { procedureNode = args.ProcedureNode; };

            import.LoadRecipeData(Path.Combine(strFolder, "Plant.prj"), SOURCE_TYPE, Path.Combine(strFolder, "Esterification.xml"));

            Assert.NotNull(procedureNode);
            XmlDocument xmlDocStep = new XmlDocument();
            XmlNamespaceManager nsmgr = TestFiles.Load(Path.Combine(strFolder, "STEP_2.exs"), xmlDocStep);
            // Declining leaves the same operations as an import with no React at all.
            Assert.Equal(new[] { "Add", "Add", "Heat to Temperature", "Filter" }, GetOperationNames(xmlDocStep, nsmgr));
        }

        [Fact]
        public void LoadRecipeData_SecondImportIntoTheSameFolder_WritesStep1()
        {
            string strFolder = TestFiles.CopySample();
            string strProject = Path.Combine(strFolder, "Plant.prj");
            string strSource = Path.Combine(strFolder, "Esterification.xml");

            // Each import uses a fresh LoadXmlSource; the second one, into a folder that already
            // holds STEP_2.exs, gets a new file name.
            new LoadXmlSource(TestFiles.LoadSourceConfig()).LoadRecipeData(strProject, SOURCE_TYPE, strSource);
            string strSecond = new LoadXmlSource(TestFiles.LoadSourceConfig()).LoadRecipeData(strProject, SOURCE_TYPE, strSource);

            Assert.Equal(Path.Combine(strFolder, "STEP1_2.exs"), strSecond.Replace('\\', '/'));
            Assert.True(File.Exists(Path.Combine(strFolder, "STEP1_2.exs")));
        }

        [Fact]
        public void LoadRecipeData_SourceWithoutProcedure_WritesTheStepWithoutUnitProcedures()
        {
            string strFolder = TestFiles.CopySample();
            string strSource = Path.Combine(strFolder, "Esterification.xml");
            // Dropping the type text leaves no RecipeElement marked as a Procedure, yet the import
            // still writes a Step, with no StepUnitProcedure rows.
            File.WriteAllText(strSource, File.ReadAllText(strSource).Replace("<RecipeElementType>Procedure</RecipeElementType>", ""));

            string strStepPath = new LoadXmlSource(TestFiles.LoadSourceConfig()).LoadRecipeData(Path.Combine(strFolder, "Plant.prj"), SOURCE_TYPE, strSource);

            XmlDocument xmlDocStep = new XmlDocument();
            // The returned path has its backslashes turned into slashes before it is loaded.
            XmlNamespaceManager nsmgr = TestFiles.Load(strStepPath.Replace('\\', '/'), xmlDocStep);
            Assert.NotNull(xmlDocStep.SelectSingleNode("/s:BPStep/s:Step", nsmgr));
            Assert.Empty(xmlDocStep.SelectNodes("//s:StepUnitProcedure", nsmgr));
        }

        [Fact]
        public void LoadRecipeData_NameInsideAWrapper_ReplacesOnlyTheLeaf()
        {
            string strFolder = TestFiles.CopySample();
            string strWrapSheet = Path.Combine(strFolder, "Wrap.xslt");
            // An identity sheet, except that each s:StringValue is wrapped in a new s:Value
            // element.
            File.WriteAllText(strWrapSheet, "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:s='" + TestFiles.StepNamespace + "'>"
                + "<xsl:template match='@*|node()'><xsl:copy><xsl:apply-templates select='@*|node()'/></xsl:copy></xsl:template>"
                + "<xsl:template match='s:StringValue'><s:Value><xsl:copy-of select='.'/></s:Value></xsl:template></xsl:stylesheet>");
            XmlDocument xmlDocConfig = TestFiles.LoadSourceConfig();
            XmlElement xmlElemWrap = xmlDocConfig.CreateElement("RecipeTransform");
            xmlElemWrap.SetAttribute("File", strWrapSheet);
            XmlNode xmlNodeStepSheet = xmlDocConfig.SelectSingleNode("//RecipeTransform");
            // The wrapping sheet goes in right after the configuration's first RecipeTransform
            // element.
            xmlNodeStepSheet.ParentNode.InsertAfter(xmlElemWrap, xmlNodeStepSheet);
            new LoadXmlSource(xmlDocConfig).LoadRecipeData(Path.Combine(strFolder, "Plant.prj"), SOURCE_TYPE, Path.Combine(strFolder, "Esterification.xml"));

            XmlDocument xmlDocStep = new XmlDocument();
            XmlNamespaceManager nsmgr = TestFiles.Load(Path.Combine(strFolder, "STEP_2.exs"), xmlDocStep);
            // The LongValue sits inside the s:Value wrapper, so replacing a name with its ID
            // changes only the StringValue leaf and keeps the wrapper.
            Assert.Equal(2, xmlDocStep.SelectNodes("//s:OperationParameter[s:ParameterName='MoleculeName']/s:Value/s:LongValue[. > 0]", nsmgr).Count);
        }

        [Theory]
        [InlineData("XslTransformation")]
        [InlineData("IntelliChemCOM")]
        public void LoadRecipeData_PreprocessesTheSourceOfAnotherType(string strPreprocessor)
        {
            string strFolder = TestFiles.CopySample();
            string strCopySheet = Path.Combine(strFolder, "Copy.xslt");
            // A sheet that copies the whole document, so the preprocessed source is the same as
            // the original source.
            File.WriteAllText(strCopySheet, "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>"
                + "<xsl:template match='/'><xsl:copy-of select='.'/></xsl:template></xsl:stylesheet>");
            XmlDocument xmlDocConfig = TestFiles.LoadSourceConfig();
            // The first Source gets a new FileType name and a Preprocess step whose Arg is the
            // copy sheet, and only an import under that new name reaches it.
            XmlElement xmlElemSource = (XmlElement)xmlDocConfig.SelectSingleNode("//Source");
            ((XmlElement)xmlElemSource.SelectSingleNode("FileType")).SetAttribute("Name", "Converted File");
            XmlElement xmlElemPreprocess = xmlDocConfig.CreateElement("Preprocess");
            xmlElemPreprocess.SetAttribute("Type", strPreprocessor);
            xmlElemPreprocess.SetAttribute("Arg", strCopySheet);
            xmlElemSource.AppendChild(xmlElemPreprocess);

            new LoadXmlSource(xmlDocConfig).LoadRecipeData(Path.Combine(strFolder, "Plant.prj"), "Converted File", Path.Combine(strFolder, "Esterification.xml"));

            XmlDocument xmlDocStep = new XmlDocument();
            XmlNamespaceManager nsmgr = TestFiles.Load(Path.Combine(strFolder, "STEP_2.exs"), xmlDocStep);
            Assert.Equal("Esterification", xmlDocStep.SelectSingleNode("//s:Step/s:StepName", nsmgr).InnerText);
            // The preprocessed import gives the same step name and the same four operations as an
            // import of the source as it is.
            Assert.Equal(4, GetOperationNames(xmlDocStep, nsmgr).Length);
        }

        [Fact]
        public void AddReactDialog_ListsTheRecipeAndGivesTheChosenPosition()
        {
            XmlDocument xmlDocSource = new XmlDocument();
            // The sample file is only read here, so it is loaded from its own place rather than
            // from a copy.
            xmlDocSource.Load(Path.Combine(TestFiles.BaseDirectory, "sample", "Esterification.xml"));
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDocSource.NameTable);
            nsmgr.AddNamespace("b", "http://www.wbf.org/xml/BatchML-V02");

            // The dialog is built from the source's Procedure element, and the using block
            // disposes it.
            using (AddReactDialog dlgAddReact = new AddReactDialog(xmlDocSource.SelectSingleNode("//b:RecipeElement[b:RecipeElementType='Procedure']", nsmgr)))
            {
                // The controls are found by name, so the dialog must keep the names treeViewRecipe
                // and buttonAdd.
                TreeView treeView = (TreeView)dlgAddReact.Controls["treeViewRecipe"];
                Button buttonAdd = (Button)dlgAddReact.Controls["buttonAdd"];
                // Unit procedures form the top level of the tree, and each operation appears as a
                // child node with its text.
                Assert.Equal(new[] { "Esterification", "Workup" }, treeView.Nodes.Cast<TreeNode>().Select(node => node.Text));
                Assert.Equal(new[] { "Add Solvent (50 kg of Ethanol)", "Add Reagent (60 kg of Acetic Acid)", "Heat" },
                    treeView.Nodes[0].Nodes.Cast<TreeNode>().Select(node => node.Text));
                // Add stays disabled until an operation is selected.
                Assert.False(buttonAdd.Enabled);

                // The tree reports a selection once its window exists.
                dlgAddReact.Show();
                treeView.SelectedNode = treeView.Nodes[0].Nodes[1];
                // The second operation under Esterification gives unit procedure UP1, its name,
                // and the zero-based position 1.
                Assert.Equal("UP1", dlgAddReact.UnitProcedureID);
                Assert.Equal("Esterification", dlgAddReact.UnitProcedureName);
                Assert.Equal(1, dlgAddReact.OperationPosition);
                Assert.True(buttonAdd.Enabled);

                treeView.SelectedNode = treeView.Nodes[1];
                // Selecting a unit procedure node rather than an operation clears the name and
                // disables Add again.
                Assert.Equal("", dlgAddReact.UnitProcedureName);
                Assert.False(buttonAdd.Enabled);
            }
        }
    }
}
