<?xml version="1.0" encoding="utf-8"?>
<!-- Equipment transform: one actual equipment for each equipment that a BatchML recipe requires,
     of the class that the requirement's EquipmentClassID constraint names. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:b="http://www.wbf.org/xml/BatchML-V02" xmlns:id="urn:IDGenerator"
    xmlns="http://www.belnelia.com/Batch Plus/EquipmentDataSet" exclude-result-prefixes="b id">
  <xsl:output method="xml" indent="yes" />
  <xsl:key name="equipment" match="b:EquipmentRequirement" use="b:ID" />
  <xsl:template match="/">
    <BPEquipment>
      <xsl:for-each select="//b:EquipmentRequirement[generate-id() = generate-id(key('equipment', b:ID)[1])]">
        <ActualEquipmentCommon>
          <ActualEquipmentID><xsl:value-of select="id:NewID()" /></ActualEquipmentID>
          <EquipmentClassID><xsl:value-of select="b:Constraint[b:ID='EquipmentClassID']/b:Condition" /></EquipmentClassID>
          <BPTag><xsl:value-of select="b:ID" /></BPTag>
        </ActualEquipmentCommon>
      </xsl:for-each>
    </BPEquipment>
  </xsl:template>
</xsl:stylesheet>
