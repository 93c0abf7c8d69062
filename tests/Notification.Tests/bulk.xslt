<?xml version="1.0" encoding="utf-8"?>
<!-- Bulk merge style sheet (SMTPSettings BulkMerge): one HTML page with the merged message bodies. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" />
  <xsl:template match="/BulkMessage">
    <html><body><p><xsl:value-of select="User/Name" />: <xsl:value-of select="MessageCount" /></p>
      <xsl:for-each select="Messages/Message"><div><xsl:value-of select="BodyMergable" /></div></xsl:for-each>
    </body></html>
  </xsl:template>
</xsl:stylesheet>
