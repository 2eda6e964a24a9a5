using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Paratext.Data.DBLServices;
using Xunit;

namespace Tests.Network
{
	public class DblTests
	{
		[Fact]
		public void MetadataKeysAndSchemasComeFromTheResources()
		{
			// The keys are read from the shared CSV resource; there are 24 of them.
			var keys = DBLMetadataKeyServices.GetDBLMetadataKeys(MetadataKeysCsvProviderFactory.Create(DBLSchemaSelections.Shared)).ToList();
			var name = keys.Single(k => k.Key == DBLMetadataKeyServices.keyIdentificationName);
			// The schemas are RELAX NG grammars loaded from resources.
			var schema = XDocument.Load(DBLSchemaProviderFactory.Create(DBLSchemaSelections.TextBundleMetadata).SchemaRng);
			var usx = XDocument.Load(DBLSchemaProviderFactory.Create(DBLSchemaSelections.Usx).SchemaRng);

			Assert.Equal(24, keys.Count);
			Assert.Equal("identification/name", name.XPath);
			Assert.True(name.IsImportant && name.IsRequired && !name.IsXhtml);
			Assert.Equal("grammar", schema.Root.Name.LocalName);
			Assert.Contains(schema.Descendants(), e => (string)e.Attribute("name") == "DBLMetadata");
			Assert.Contains(usx.Descendants(), e => (string)e.Attribute("name") == "usx");
		}

		[Fact]
		public void EmptyMetadataBuiltFromXPathsIsFilledWithValues()
		{
			var xpaths = new[]
			{
				"/DBLMetadata", "/DBLMetadata/@id", "/DBLMetadata/identification", "/DBLMetadata/identification/name",
				"/DBLMetadata/identification/systemId[@type='paratext']/id", "/DBLMetadata/language/iso"
			};

			// Builds the element and attribute skeleton from the paths. The predicate
			// [@type='paratext'] becomes an attribute of systemId.
			var doc = DBLServices.CreateEmptyMetadata(xpaths);
			// Each value lands at its path in the skeleton.
			DBLServices.CreateXmlWithValues(new Dictionary<string, string>
			{
				["/DBLMetadata/@id"] = "2880c78491b2f8ce",
				["/DBLMetadata/identification/name"] = "Test Bible",
				["/DBLMetadata/identification/systemId[@type='paratext']/id"] = "0123456789abcdef",
				["/DBLMetadata/language/iso"] = "fra"
			}, doc);

			Assert.Equal("<DBLMetadata id=\"2880c78491b2f8ce\"><identification><name>Test Bible</name>" +
				"<systemId type=\"paratext\"><id>0123456789abcdef</id></systemId></identification>" +
				"<language><iso>fra</iso></language></DBLMetadata>", doc.OuterXml);
			Assert.Equal("Test Bible", DBLMetadataKeyServices.GetKeyValuePair(doc, DBLMetadataKeyServices.keyIdentificationName).XPathValue);
			Assert.Equal("0123456789abcdef", DBLMetadataKeyServices.GetKeyValuePair(doc, DBLMetadataKeyServices.keyIdentificationSystemIdParatext).XPathValue);
			// Lists every element and attribute path without predicates, in document order, each
			// attribute right after its element.
			Assert.Equal(new[]
			{
				"/DBLMetadata", "/DBLMetadata/@id", "/DBLMetadata/identification", "/DBLMetadata/identification/name",
				"/DBLMetadata/identification/systemId", "/DBLMetadata/identification/systemId/@type",
				"/DBLMetadata/identification/systemId/id", "/DBLMetadata/language", "/DBLMetadata/language/iso"
			}, DBLServices.ExtractXPaths(doc.OuterXml));
		}
	}
}
