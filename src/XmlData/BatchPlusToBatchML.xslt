<?xml version="1.0" encoding="utf-8"?>
<!-- BatchML export: the step of a BatchPlusData document (project, materials, equipment and step
     data) as a BatchML procedure without a namespace. Each step comment becomes a pair of
     parameters, Comment_CommentTypeID (the project's type name) then Comment_CommentText. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:p="http://www.belnelia.com/Batch Plus/ProjectDataSet" xmlns:m="http://www.belnelia.com/Batch Plus/MaterialsDataSet"
    xmlns:e="http://www.belnelia.com/Batch Plus/EquipmentDataSet" xmlns:s="http://www.belnelia.com/Batch Plus/StepDataSet"
    exclude-result-prefixes="p m e s">
  <xsl:output method="xml" indent="yes" />
  <xsl:key name="commentType" match="p:CommentType" use="p:CommentTypeID" />
  <xsl:key name="material" match="m:ActualMaterialCommon" use="m:MaterialID" />
  <xsl:key name="equipment" match="e:ActualEquipmentCommon" use="e:ActualEquipmentID" />
  <xsl:template match="/">
    <xsl:variable name="step" select="//s:BPStep" />
    <BatchInformation>
      <MasterRecipe>
        <ID><xsl:value-of select="$step/s:Step/s:StepName" /></ID>
        <RecipeElement>
          <ID><xsl:value-of select="$step/s:Step/s:StepName" /></ID>
          <RecipeElementType>Procedure</RecipeElementType>
          <xsl:for-each select="$step/s:StepComment">
            <Parameter>
              <ID>Comment_CommentTypeID</ID>
              <Value><ValueString><xsl:value-of select="key('commentType', s:CommentTypeID)/p:CommentTypeName" /></ValueString></Value>
            </Parameter>
            <Parameter>
              <ID>Comment_CommentText</ID>
              <Value><ValueString><xsl:value-of select="s:CommentText" /></ValueString></Value>
            </Parameter>
          </xsl:for-each>
          <xsl:for-each select="$step/s:StepUnitProcedure">
            <xsl:sort select="s:Position" data-type="number" />
            <RecipeElement>
              <ID><xsl:value-of select="s:UnitProcedureID" /></ID>
              <Description><xsl:value-of select="s:Description" /></Description>
              <RecipeElementType>UnitProcedure</RecipeElementType>
              <EquipmentRequirement><ID><xsl:value-of select="key('equipment', s:EquipmentID)/e:BPTag" /></ID></EquipmentRequirement>
              <xsl:for-each select="$step/s:StepOperation[s:UnitProcedureID = current()/s:UnitProcedureID]">
                <xsl:sort select="s:Position" data-type="number" />
                <RecipeElement>
                  <ID><xsl:value-of select="s:OperationID" /></ID>
                  <RecipeElementType>Operation</RecipeElementType>
                  <Parameter>
                    <ID>OperationTitle</ID>
                    <Value><ValueString><xsl:value-of select="s:OperationName" /></ValueString></Value>
                  </Parameter>
                  <xsl:for-each select="$step/s:OperationParameter[s:OperationID = current()/s:OperationID]">
                    <Parameter>
                      <ID><xsl:value-of select="s:ParameterName" /></ID>
                      <ParameterType>ProcessParameter</ParameterType>
                      <Value>
                        <ValueString>
                          <xsl:choose>
                            <xsl:when test="s:ParameterName = 'MoleculeName' and s:LongValue"><xsl:value-of select="key('material', s:LongValue)/m:MaterialName" /></xsl:when>
                            <xsl:otherwise><xsl:value-of select="s:StringValue | s:LongValue" /></xsl:otherwise>
                          </xsl:choose>
                        </ValueString>
                        <UnitOfMeasure><xsl:value-of select="s:UnitOfMeasure" /></UnitOfMeasure>
                      </Value>
                    </Parameter>
                  </xsl:for-each>
                </RecipeElement>
              </xsl:for-each>
            </RecipeElement>
          </xsl:for-each>
        </RecipeElement>
      </MasterRecipe>
    </BatchInformation>
  </xsl:template>
</xsl:stylesheet>
