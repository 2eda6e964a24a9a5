<?xml version="1.0" encoding="utf-8"?>
<!--
  Lists the xpath of every element and attribute of a document, one per line, in document order
  (e.g. "/DBLMetadata", "/DBLMetadata/@id", "/DBLMetadata/identification/name"). An element that has
  siblings of its own name gets its position among them, e.g. "/DBLMetadata/countries/country[2]".
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:output method="text" encoding="utf-8"/>

	<xsl:template match="*">
		<xsl:variable name="path">
			<xsl:for-each select="ancestor-or-self::*">
				<xsl:text>/</xsl:text>
				<xsl:value-of select="name()"/>
				<xsl:if test="count(../*[name() = name(current())]) &gt; 1">
					<xsl:value-of select="concat('[', count(preceding-sibling::*[name() = name(current())]) + 1, ']')"/>
				</xsl:if>
			</xsl:for-each>
		</xsl:variable>
		<xsl:value-of select="$path"/>
		<xsl:text>&#10;</xsl:text>
		<xsl:for-each select="@*">
			<xsl:value-of select="concat($path, '/@', name())"/>
			<xsl:text>&#10;</xsl:text>
		</xsl:for-each>
		<xsl:apply-templates select="*"/>
	</xsl:template>
</xsl:stylesheet>
