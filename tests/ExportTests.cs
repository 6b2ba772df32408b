/*
 * Tests the export side of ImportExport against the sample files. SaveStepToXml is called
 * directly, and SaveStepToBatchML is called both directly and through the BatchPlusHost program,
 * whose printed result is compared as text. Each test starts from TestFiles.CopySample and changes
 * files only in the folder it returns.
 */
using System.IO;
using System.Linq;
using System.Xml;
using BelneLia.BatchPlus.Common;
using Xunit;

namespace BelneLia.BatchPlus.Xml.Tests
{
    public class ExportTests
    {
        [Fact]
        public void SaveStepToXml_WritesTheStepDataToTheTarget()
        {
            string strFolder = TestFiles.CopySample();
            string strTarget = Path.Combine(strFolder, "Brine.xml");

            // SaveStepToXml reports success as true; the target then holds the step data with
            // BPStep as its root.
            Assert.True(new ImportExport().SaveStepToXml(Path.Combine(strFolder, "Brine.stp"), strTarget));

            XmlDocument xmlDocTarget = new XmlDocument();
            XmlNamespaceManager nsmgr = TestFiles.Load(strTarget, xmlDocTarget);
            Assert.Equal("Brine", xmlDocTarget.SelectSingleNode("/s:BPStep/s:Step/s:StepName", nsmgr).InnerText);
            Assert.Equal(3, xmlDocTarget.SelectNodes("/s:BPStep/s:StepOperation", nsmgr).Count);
        }

        [Fact]
        public void SaveStepToBatchML_WritesTheProcedureWithCommentsAndVariablesAsParameters()
        {
            string strFolder = TestFiles.CopySample();
            string strTarget = Path.Combine(strFolder, "Brine.batchml.xml");

            // RunHost gives back what the host printed, and the host prints the bool result, so
            // success reads as True.
            Assert.Equal("True", TestFiles.RunHost("SaveStepToBatchML", Path.Combine(strFolder, "Brine.stp"), strTarget));

            XmlDocument xmlDocTarget = new XmlDocument();
            xmlDocTarget.Load(strTarget);
            // These paths use no prefix, so the BatchML output's elements must be in no namespace;
            // the procedure's ID is the step name.
            XmlNode procedure = xmlDocTarget.SelectSingleNode("/BatchInformation/MasterRecipe/RecipeElement[RecipeElementType='Procedure']");
            Assert.Equal("Brine", procedure.SelectSingleNode("ID").InnerText);
            // The first RecipeElement under the unit procedure described as Dissolution is an
            // operation, and its title and molecule come out as ValueString parameters.
            XmlNode operation = procedure.SelectSingleNode("RecipeElement[Description='Dissolution']/RecipeElement[1]");
            Assert.Equal("Add", operation.SelectSingleNode("Parameter[ID='OperationTitle']/Value/ValueString").InnerText);
            Assert.Equal("Water", operation.SelectSingleNode("Parameter[ID='MoleculeName']/Value/ValueString").InnerText);
            // The General comment stays as its pair; the Manufacturing Variables pair is gone.
            Assert.Equal(new[] { "Comment_CommentTypeID", "Comment_CommentText", "Temperature", "Agitation" },
                procedure.SelectNodes("Parameter/ID").Cast<XmlNode>().Select(node => node.InnerText));
            Assert.Equal("Wear goggles.", procedure.SelectSingleNode("Parameter[ID='Comment_CommentText']/Value/ValueString").InnerText);
            XmlNode temperature = procedure.SelectSingleNode("Parameter[ID='Temperature']");
            Assert.Equal("ProcessParameter", temperature.SelectSingleNode("ParameterType").InnerText);
            // The four children of Value, joined by spaces in document order, must read 80,
            // Constant, real and degC.
            Assert.Equal("80 Constant real degC", string.Join(" ",
                temperature.SelectNodes("Value/*").Cast<XmlNode>().Select(node => node.InnerText)));
        }

        [Fact]
        public void SaveStepToBatchML_WithoutProjectFile_ReturnsFalse()
        {
            string strFolder = TestFiles.CopySample();
            File.Delete(Path.Combine(strFolder, "Plant.prj"));

            // Assert.False passes only if the call returns, so a missing project file has to come
            // back as false rather than as an exception.
            Assert.False(new ImportExport().SaveStepToBatchML(Path.Combine(strFolder, "Brine.stp"), Path.Combine(strFolder, "out.xml")));
        }

        [Fact]
        public void SaveStepToBatchML_SkipsIncompleteVariablesAndKeepsTextThatDoesNotDecompress()
        {
            string strFolder = TestFiles.CopySample();
            string strStep = Path.Combine(strFolder, "Brine.stp");
            string strTarget = Path.Combine(strFolder, "out.xml");
            // Starts with the compression prefix, so it is taken as compressed text, but its
            // Base64 payload does not inflate.
            string strDamaged = "@UYX<C51FBICF//4BAgNVZg==";
            XmlDocument xmlDocStep = new XmlDocument();
            XmlNamespaceManager nsmgr = TestFiles.Load(strStep, xmlDocStep);
            xmlDocStep.SelectSingleNode("//s:StepComment[s:CommentTypeID=1]/s:CommentText", nsmgr).InnerText = strDamaged;
            // The type 2 comment gets compressed Variables XML with one complete variable and
            // three others, each lacking a Name, a Value or a DataType.
            xmlDocStep.SelectSingleNode("//s:StepComment[s:CommentTypeID=2]/s:CommentText", nsmgr).InnerText = new StringCompressor().CompressString(
                "<Variables><Variable Name='Kept' Value='1' DataType='real'/><Variable Value='2' DataType='real'/>"
                + "<Variable Name='NoValue' DataType='real'/><Variable Name='NoType' Value='3'/></Variables>");
            xmlDocStep.Save(strStep);

            Assert.Equal("True", TestFiles.RunHost("SaveStepToBatchML", strStep, strTarget));

            XmlDocument xmlDocTarget = new XmlDocument();
            xmlDocTarget.Load(strTarget);
            XmlNode procedure = xmlDocTarget.SelectSingleNode("//RecipeElement[RecipeElementType='Procedure']");
            Assert.Equal(new[] { "Comment_CommentTypeID", "Comment_CommentText", "Kept" },
                procedure.SelectNodes("Parameter/ID").Cast<XmlNode>().Select(node => node.InnerText));
            // Text that fails to decompress is written out unchanged instead of stopping the
            // export.
            Assert.Equal(strDamaged, procedure.SelectSingleNode("Parameter[ID='Comment_CommentText']/Value/ValueString").InnerText);
            // Kept has no unit in its Variable, yet its UnitOfMeasure element is still written,
            // empty.
            Assert.Equal("", procedure.SelectSingleNode("Parameter[ID='Kept']/Value/UnitOfMeasure").InnerText);
        }
    }
}
