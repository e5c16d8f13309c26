<?xml version="1.0" encoding="utf-8"?>
<!-- The weekly distance report (DistanceReportSource's XML) as a plain HTML table: per vehicle, each week's days and
     summary, then the vehicle's total. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" />
  <xsl:template match="/Report">
    <h1><xsl:value-of select="Head/Name" /><xsl:text> </xsl:text><xsl:value-of select="Head/StoredName" /></h1>
    <xsl:for-each select="Body/Vehicles/Vehicle">
      <h2 class="vehicle"><xsl:value-of select="Name" /><xsl:text> (</xsl:text><xsl:value-of select="Username" />)</h2>
      <table>
        <tr><th>Period</th><th>Start</th><th>Stop</th><th>Distance</th><th>Travel time</th><th>Idle time</th><th>Average speed</th><th>Max speed</th></tr>
        <xsl:for-each select="SubReports/SubReport">
          <xsl:for-each select="Trips/Trip">
            <tr class="trip"><td><xsl:value-of select="Start/WeekDay" /></td>
              <td><xsl:value-of select="Start/Date/@Date" /><xsl:text> </xsl:text><xsl:value-of select="Start/Date/@Time" /></td>
              <td><xsl:value-of select="Stop/Date/@Date" /><xsl:text> </xsl:text><xsl:value-of select="Stop/Date/@Time" /></td>
              <xsl:call-template name="figures"><xsl:with-param name="s" select="." /></xsl:call-template></tr>
          </xsl:for-each>
          <tr class="{@type}"><td><xsl:value-of select="@type" /></td>
            <td><xsl:value-of select="Start/ShortDate" /></td><td><xsl:value-of select="Stop/ShortDate" /></td>
            <xsl:call-template name="figures"><xsl:with-param name="s" select="Summary" /></xsl:call-template></tr>
        </xsl:for-each>
        <tr class="total"><td>Total</td><td><xsl:value-of select="Start/ShortDate" /></td><td><xsl:value-of select="Stop/ShortDate" /></td>
          <xsl:call-template name="figures"><xsl:with-param name="s" select="Summary" /></xsl:call-template></tr>
      </table>
    </xsl:for-each>
  </xsl:template>
  <xsl:template name="figures">
    <xsl:param name="s" />
    <td class="distance"><xsl:value-of select="$s/Distance" /><xsl:text> </xsl:text><xsl:value-of select="$s/Distance/@Unit" /></td>
    <td><xsl:apply-templates select="$s/TravelTime/TS" /></td>
    <td><xsl:apply-templates select="$s/IdleTime/TS" /></td>
    <td><xsl:value-of select="$s/Speed/Average | $s/Speed/Avg" /><xsl:text> </xsl:text><xsl:value-of select="($s/Speed/Average | $s/Speed/Avg)/@Unit" /></td>
    <td><xsl:value-of select="$s/Speed/Max" /><xsl:text> </xsl:text><xsl:value-of select="$s/Speed/Max/@Unit" /></td>
  </xsl:template>
  <xsl:template match="TS"><xsl:value-of select="@Days" />d <xsl:value-of select="@Houres" />:<xsl:value-of select="@Minutes" />:<xsl:value-of select="@Seconds" /></xsl:template>
</xsl:stylesheet>
