// Stand-in for the SIL.Xml library (not available here): only the members this project calls, written from its callers.
using System.Xml;

namespace SIL.Xml
{
	/// <summary>
	/// The settings used to read XML data files in one consistent way.
	/// </summary>
	public static class CanonicalXmlSettings
	{
		/// <summary>
		/// Reader settings for the given conformance level: insignificant whitespace is skipped,
		/// and a DTD is ignored rather than resolved.
		/// </summary>
		public static XmlReaderSettings CreateXmlReaderSettings(ConformanceLevel conformanceLevel)
		{
			return new XmlReaderSettings
			{
				ConformanceLevel = conformanceLevel,
				IgnoreWhitespace = true,
				CheckCharacters = false,
				DtdProcessing = DtdProcessing.Ignore,
				XmlResolver = null
			};
		}
	}
}
