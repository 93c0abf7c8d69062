<?xml version="1.0" encoding="utf-8"?>
<!--
  Default bulk merge style sheet (embedded as Ixvavik.Notification.BulkMessageMerge.xslt; a file named in
  SMTPSettings BulkMerge takes its place). Input: a BulkMessage as XmlSerializer writes it (User, Messages,
  MessageCount). Output: one HTML page with every message's title and body; HTML bodies come as the content
  of their body element (BodyMergable), text bodies are escaped and keep their line breaks.
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="no" />
  <xsl:template match="/BulkMessage">
    <html>
      <head><title><xsl:value-of select="MessageCount" /> notifications</title></head>
      <body>
        <p>%RECIPIENTNAME%: <xsl:value-of select="MessageCount" /> notifications</p>
        <xsl:for-each select="Messages/Message">
          <div class="notification">
            <h3><xsl:value-of select="Title" /></h3>
            <xsl:choose>
              <xsl:when test="Format = 'HTML'"><xsl:value-of select="BodyMergable" disable-output-escaping="yes" /></xsl:when>
              <xsl:otherwise><pre><xsl:value-of select="BodyMergable" /></pre></xsl:otherwise>
            </xsl:choose>
          </div>
          <hr />
        </xsl:for-each>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
