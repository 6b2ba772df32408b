/*
 * Checks that BPXslTransform.PerformXslTransformations runs style sheets in order, each on the
 * previous sheet's output, and gives them the ID, compression and mapping extension objects plus
 * the mapping-file path as a parameter. The test writes a mapping file and two sheets into a fresh
 * copy of the sample folder, transforms a two-operation recipe, and inspects the final XML.
 */
using System.IO;
using System.Linq;
using System.Xml;
using BelneLia.BatchPlus.Common;
using Xunit;

namespace BelneLia.BatchPlus.Xml.Tests
{
    public class TransformTests
    {
        /// <summary>
        /// The id, c and h prefixes resolve only if the transform registers extension objects under
        /// these exact URNs.
        /// </summary>
        private const string SHEET_START = "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' "
            + "xmlns:id='urn:IDGenerator' xmlns:c='urn:StringCompress' xmlns:h='urn:TransformHelper'>";

        [Fact]
        public void PerformXslTransformations_ChainsTheSheetsWithTheExtensionObjectsAndMapping()
        {
            string strFolder = TestFiles.CopySample();
            string strMapping = Path.Combine(strFolder, "Mapping.xml");
            // Only Heat is mapped, so Stir shows that an unmapped name comes back unchanged.
            File.WriteAllText(strMapping, "<OperationMapping><Operation Source='Heat' Target='Heat to Temperature'/></OperationMapping>");
            string strFirst = Path.Combine(strFolder, "First.xslt");
            File.WriteAllText(strFirst, SHEET_START + "<xsl:template match='/'><ops><xsl:for-each select='//op'>"
                + "<op id='{id:NewID()}' packed='{c:CompressString(string(.))}'><xsl:value-of select='.'/></op>"
                + "</xsl:for-each></ops></xsl:template></xsl:stylesheet>");
            string strSecond = Path.Combine(strFolder, "Second.xslt");
            // The second sheet sees the id and packed attributes only because it reads the first
            // sheet's output.
            File.WriteAllText(strSecond, SHEET_START + "<xsl:param name='OperationMappingFile'/><xsl:template match='/'>"
                + "<names mapping='{$OperationMappingFile}'><xsl:for-each select='//op'>"
                + "<name id='{@id}' packed='{@packed}'><xsl:value-of select='h:MapOperationName(string(.))'/></name>"
                + "</xsl:for-each></names></xsl:template></xsl:stylesheet>");

            string strResult = BPXslTransform.PerformXslTransformations("<recipe><op>Heat</op><op>Stir</op></recipe>",
                new[] { strFirst, strSecond }, strMapping);

            XmlDocument xmlDocResult = new XmlDocument();
            xmlDocResult.LoadXml(strResult);
            Assert.Equal(strMapping, xmlDocResult.DocumentElement.GetAttribute("mapping"));
            XmlElement[] names = xmlDocResult.SelectNodes("//name").Cast<XmlElement>().ToArray();
            Assert.Equal(new[] { "Heat to Temperature", "Stir" }, names.Select(name => name.InnerText));
            // Expects numbering to start at 1 for the first op within this call.
            Assert.Equal(new[] { "1", "2" }, names.Select(name => name.GetAttribute("id")));
            // Compressing and then decompressing must return the original text.
            Assert.Equal("Stir", new StringCompressor().DecompressString(names[1].GetAttribute("packed")));
        }
    }
}
