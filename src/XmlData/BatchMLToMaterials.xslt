<?xml version="1.0" encoding="utf-8"?>
<!-- Material transform: the materials that a BatchML recipe names (MoleculeName, Educt and
     Product parameters) and its reaction, the procedure's Educt and Product parameters. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:b="http://www.wbf.org/xml/BatchML-V02" xmlns:id="urn:IDGenerator"
    xmlns="http://www.belnelia.com/Batch Plus/MaterialsDataSet" exclude-result-prefixes="b id">
  <xsl:output method="xml" indent="yes" />
  <xsl:key name="material" match="b:Parameter[b:ID='MoleculeName' or b:ID='Educt' or b:ID='Product']" use="b:Value/b:ValueString" />
  <xsl:template match="/">
    <BPMaterials>
      <xsl:for-each select="//b:Parameter[b:ID='MoleculeName' or b:ID='Educt' or b:ID='Product'][generate-id() = generate-id(key('material', b:Value/b:ValueString)[1])]">
        <ActualMaterialCommon>
          <MaterialID><xsl:value-of select="id:NewID()" /></MaterialID>
          <MaterialName><xsl:value-of select="b:Value/b:ValueString" /><GUID><xsl:value-of select="id:NewGUID()" /></GUID></MaterialName>
        </ActualMaterialCommon>
      </xsl:for-each>
      <xsl:variable name="reactants" select="//b:RecipeElement[b:RecipeElementType='Procedure']/b:Parameter[b:ID='Educt' or b:ID='Product']" />
      <xsl:if test="$reactants">
        <xsl:variable name="reactionID" select="id:NewID()" />
        <ReactionDataSetTable>
          <ReactionDataSetID><xsl:value-of select="$reactionID" /></ReactionDataSetID>
          <ReactionDataSetName>Imported Reaction</ReactionDataSetName>
        </ReactionDataSetTable>
        <xsl:for-each select="$reactants">
          <ReactionCoefficientTable>
            <ReactionDataSetID><xsl:value-of select="$reactionID" /></ReactionDataSetID>
            <MaterialID><xsl:value-of select="b:Value/b:ValueString" /></MaterialID>
            <Coefficient><xsl:choose><xsl:when test="b:ID='Educt'">-1</xsl:when><xsl:otherwise>1</xsl:otherwise></xsl:choose></Coefficient>
          </ReactionCoefficientTable>
        </xsl:for-each>
      </xsl:if>
    </BPMaterials>
  </xsl:template>
</xsl:stylesheet>
