<?xml version="1.0" encoding="utf-8"?>
<!-- Used by SystemFunction.ConvertDStoRS: turns the rows of table $tablename of a DataSet's XML
     (columns written as attributes) into rs:data with one z:row each. A row keeps an end tag,
     since HackADOXML closes a row on it. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:rs="urn:schemas-microsoft-com:rowset" xmlns:z="#RowsetSchema">
  <xsl:param name="tablename" />
  <xsl:template match="/">
    <xml>
      <rs:data>
        <xsl:for-each select="*/*[local-name() = $tablename]">
          <z:row>
            <xsl:copy-of select="@*" />
            <xsl:text> </xsl:text>
          </z:row>
        </xsl:for-each>
      </rs:data>
    </xml>
  </xsl:template>
</xsl:stylesheet>
