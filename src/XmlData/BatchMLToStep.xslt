<?xml version="1.0" encoding="utf-8"?>
<!-- Recipe transform: the step of a BatchML procedure. It reads BatchML elements and the React
     operation that the import adds without a namespace, so it matches elements by local name.
     Materials, equipment and the reaction stay names here; the import swaps them for IDs. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:helper="urn:TransformHelper" xmlns:id="urn:IDGenerator" xmlns:compress="urn:StringCompress"
    xmlns="http://www.belnelia.com/Batch Plus/StepDataSet" exclude-result-prefixes="helper id compress">
  <xsl:output method="xml" indent="yes" />
  <xsl:template match="/">
    <xsl:variable name="procedure" select="//*[local-name()='RecipeElement'][*[local-name()='RecipeElementType']='Procedure']" />
    <xsl:variable name="stepID" select="string($procedure/@StepID)" />
    <BPStep>
      <Step>
        <StepID><xsl:value-of select="$stepID" /></StepID>
        <StepName><xsl:value-of select="$procedure/*[local-name()='ID']" /></StepName>
        <InputUOMSetID>1</InputUOMSetID>
      </Step>
      <StepComment>
        <CommentID>1</CommentID>
        <StepID><xsl:value-of select="$stepID" /></StepID>
        <CommentTypeID>1</CommentTypeID>
        <CommentText><xsl:value-of select="compress:CompressString(string($procedure/*[local-name()='ImportDescription']))" /></CommentText>
      </StepComment>
      <xsl:for-each select="$procedure/*[local-name()='RecipeElement'][*[local-name()='RecipeElementType']='UnitProcedure']">
        <xsl:variable name="unitProcedureID" select="id:NewID()" />
        <StepUnitProcedure>
          <UnitProcedureID><xsl:value-of select="$unitProcedureID" /></UnitProcedureID>
          <StepID><xsl:value-of select="$stepID" /></StepID>
          <Position><xsl:value-of select="position()" /></Position>
          <Description><xsl:value-of select="*[local-name()='Description']" /></Description>
          <EquipmentID><xsl:value-of select="*[local-name()='EquipmentRequirement']/*[local-name()='ID']" /></EquipmentID>
        </StepUnitProcedure>
        <xsl:for-each select=".//*[local-name()='RecipeElement'][*[local-name()='RecipeElementType']='Operation']">
          <xsl:variable name="operationID" select="id:NewID()" />
          <xsl:variable name="titleParameter" select="*[local-name()='Parameter'][*[local-name()='ID']='OperationTitle']" />
          <StepOperation>
            <OperationID><xsl:value-of select="$operationID" /></OperationID>
            <UnitProcedureID><xsl:value-of select="$unitProcedureID" /></UnitProcedureID>
            <Position><xsl:value-of select="position()" /></Position>
            <OperationName>
              <xsl:choose>
                <xsl:when test="$titleParameter"><xsl:value-of select="helper:MapOperationName(string($titleParameter/*[local-name()='Value']/*[local-name()='ValueString']))" /></xsl:when>
                <xsl:otherwise><xsl:value-of select="helper:MapOperationName(string(*[local-name()='Description']))" /></xsl:otherwise>
              </xsl:choose>
            </OperationName>
          </StepOperation>
          <xsl:for-each select="*[local-name()='Parameter'][*[local-name()='ID']!='OperationTitle']">
            <OperationParameter>
              <OperationID><xsl:value-of select="$operationID" /></OperationID>
              <ParameterName><xsl:value-of select="*[local-name()='ID']" /></ParameterName>
              <StringValue><xsl:value-of select="*[local-name()='Value']/*[local-name()='ValueString']" /></StringValue>
              <UnitOfMeasure><xsl:value-of select="*[local-name()='Value']/*[local-name()='UnitOfMeasure']" /></UnitOfMeasure>
            </OperationParameter>
          </xsl:for-each>
        </xsl:for-each>
      </xsl:for-each>
    </BPStep>
  </xsl:template>
</xsl:stylesheet>
