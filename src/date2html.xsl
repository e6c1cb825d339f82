<?xml version="1.0" encoding="utf-8"?>
<!--
  WindAlarm day report.
  Input: a station history file <ID>.xml, i.e.
    <station><id>ID</id><name>Name</name> <data>...</data> <data>...</data> ... </station>
  where each <data> record has a DateTime child (yyyy-MM-ddTHH:mm:ss) and optional
  WindSpeed, WindGusts, WindDirectionText, WindDirectionDeg, Temperature, DewPoint,
  Humidity, Pressure, metar, ... children.
  Parameter: date, the day to report as yyyy-MM-dd. Only records whose DateTime starts
  with it are listed, one table row each, in time order.
  Output: one plain HTML page, no scripts and no external files. Cells never stay empty
  (a missing value shows as "-"), so no empty elements are written even when the result
  goes through an XmlWriter.
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>

  <xsl:param name="date"/>

  <xsl:variable name="id" select="normalize-space(/station/id)"/>
  <xsl:variable name="name" select="normalize-space(/station/name)"/>
  <xsl:variable name="records" select="/station/data[starts-with(normalize-space(DateTime), $date)]"/>

  <xsl:template match="/">
    <html>
      <head>
        <meta http-equiv="Content-Type" content="text/html; charset=utf-8"/>
        <title>
          <xsl:text>WindAlarm - </xsl:text>
          <xsl:value-of select="$name"/>
          <xsl:text> (</xsl:text>
          <xsl:value-of select="$id"/>
          <xsl:text>) - </xsl:text>
          <xsl:value-of select="$date"/>
        </title>
        <style type="text/css">
          body { font-family: Tahoma, Verdana, Arial, sans-serif; font-size: 10pt; margin: 1em 2em; }
          h1 { font-size: 16pt; margin-bottom: 0.2em; }
          h2 { font-size: 12pt; font-weight: normal; margin-top: 0; }
          table { border-collapse: collapse; }
          th, td { border: 1px solid #999999; padding: 2px 6px; }
          th { background-color: #dde6f0; text-align: center; }
          td { text-align: right; }
          td.dir, td.metar { text-align: left; }
          td.metar { font-family: "Courier New", monospace; font-size: 9pt; }
          tr.alt td { background-color: #f4f7fa; }
          p.none { font-style: italic; }
        </style>
      </head>
      <body>
        <h1>
          <xsl:value-of select="$name"/>
          <xsl:text> (</xsl:text>
          <xsl:value-of select="$id"/>
          <xsl:text>)</xsl:text>
        </h1>
        <h2>
          <xsl:value-of select="$date"/>
        </h2>
        <xsl:choose>
          <xsl:when test="$records">
            <table>
              <tr>
                <th>Time (UTC)</th>
                <th>Direction</th>
                <th>Wind (kts)</th>
                <th>Gusts (kts)</th>
                <th>Temperature (&#176;C)</th>
                <th>Dew point (&#176;C)</th>
                <th>Humidity (%)</th>
                <th>Pressure (hPa)</th>
                <th>METAR</th>
              </tr>
              <xsl:apply-templates select="$records">
                <xsl:sort select="normalize-space(DateTime)" data-type="text" order="ascending"/>
              </xsl:apply-templates>
            </table>
            <p>
              <xsl:value-of select="count($records)"/>
              <xsl:text> report(s).</xsl:text>
            </p>
          </xsl:when>
          <xsl:otherwise>
            <p class="none">No reports stored for this day.</p>
          </xsl:otherwise>
        </xsl:choose>
      </body>
    </html>
  </xsl:template>

  <xsl:template match="data">
    <tr>
      <xsl:if test="position() mod 2 = 0">
        <xsl:attribute name="class">alt</xsl:attribute>
      </xsl:if>
      <td>
        <xsl:value-of select="substring(normalize-space(DateTime), 12, 5)"/>
      </td>
      <td class="dir">
        <xsl:call-template name="direction"/>
      </td>
      <td>
        <xsl:call-template name="number">
          <xsl:with-param name="value" select="WindSpeed"/>
        </xsl:call-template>
      </td>
      <td>
        <xsl:call-template name="number">
          <xsl:with-param name="value" select="WindGusts"/>
        </xsl:call-template>
      </td>
      <td>
        <xsl:call-template name="number">
          <xsl:with-param name="value" select="Temperature"/>
        </xsl:call-template>
      </td>
      <td>
        <xsl:call-template name="number">
          <xsl:with-param name="value" select="DewPoint"/>
        </xsl:call-template>
      </td>
      <td>
        <xsl:call-template name="number">
          <xsl:with-param name="value" select="Humidity"/>
        </xsl:call-template>
      </td>
      <td>
        <xsl:call-template name="number">
          <xsl:with-param name="value" select="Pressure"/>
        </xsl:call-template>
      </td>
      <td class="metar">
        <xsl:call-template name="text">
          <xsl:with-param name="value" select="metar"/>
        </xsl:call-template>
      </td>
    </tr>
  </xsl:template>

  <!-- Compass text plus degrees, e.g. "WSW (240°)"; VRB (stored as -1 degrees) shows as "VRB". -->
  <xsl:template name="direction">
    <xsl:variable name="text" select="normalize-space(WindDirectionText)"/>
    <xsl:variable name="deg" select="number(WindDirectionDeg)"/>
    <xsl:choose>
      <xsl:when test="$text != '' and $text != '?'">
        <xsl:value-of select="$text"/>
      </xsl:when>
      <xsl:when test="not($deg &gt;= 0)">
        <xsl:text>-</xsl:text>
      </xsl:when>
    </xsl:choose>
    <xsl:if test="$deg &gt;= 0">
      <xsl:if test="$text != '' and $text != '?'">
        <xsl:text> </xsl:text>
      </xsl:if>
      <xsl:text>(</xsl:text>
      <xsl:value-of select="format-number($deg, '0')"/>
      <xsl:text>&#176;)</xsl:text>
    </xsl:if>
  </xsl:template>

  <!-- A number rounded to whole units, or "-" when it is missing or not a number. -->
  <xsl:template name="number">
    <xsl:param name="value"/>
    <xsl:variable name="n" select="number(normalize-space($value))"/>
    <xsl:choose>
      <xsl:when test="$n = $n">
        <xsl:value-of select="format-number($n, '0')"/>
      </xsl:when>
      <xsl:otherwise>
        <xsl:text>-</xsl:text>
      </xsl:otherwise>
    </xsl:choose>
  </xsl:template>

  <!-- Text as stored, or "-" when it is missing or blank. -->
  <xsl:template name="text">
    <xsl:param name="value"/>
    <xsl:choose>
      <xsl:when test="normalize-space($value) != ''">
        <xsl:value-of select="normalize-space($value)"/>
      </xsl:when>
      <xsl:otherwise>
        <xsl:text>-</xsl:text>
      </xsl:otherwise>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
