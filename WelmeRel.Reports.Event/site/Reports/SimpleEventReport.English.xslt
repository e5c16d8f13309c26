<?xml version="1.0" encoding="utf-8"?>
<!-- The event report (EventReportSource's XML) as a plain HTML table: per user, each event of the rule with its
     start, stop, duration and arguments. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" />
  <xsl:template match="/Report">
    <h1><xsl:value-of select="Head/Name" /><xsl:text> </xsl:text><xsl:value-of select="Head/StoredName" /></h1>
    <xsl:for-each select="Body/SubReport">
      <h2 class="user"><xsl:value-of select="User/Name" /><xsl:text> (</xsl:text><xsl:value-of select="User/Username" />)</h2>
      <table>
        <tr><th>Stage</th><th>Cause</th><th>Start</th><th>Stop</th><th>Duration</th><th>Arguments</th></tr>
        <xsl:for-each select=".//Data">
          <tr class="event"><td><xsl:value-of select="@Stage" /></td><td><xsl:value-of select="Cause" /></td>
            <td><xsl:value-of select="Start/DateTime/Date" /></td><td><xsl:value-of select="Stop/DateTime/Date" /></td>
            <td><xsl:value-of select="Duration/TS/@Days" />d <xsl:value-of select="Duration/TS/@Houres" />:<xsl:value-of select="Duration/TS/@Minutes" />:<xsl:value-of select="Duration/TS/@Seconds" /></td>
            <td><xsl:for-each select="Arguments/Argument"><xsl:value-of select="." /><xsl:text> </xsl:text></xsl:for-each></td></tr>
        </xsl:for-each>
      </table>
    </xsl:for-each>
  </xsl:template>
</xsl:stylesheet>
