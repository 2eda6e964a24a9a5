using System.Xml;

namespace PtxUtils.Tenuto.Reader
{

	/// <summary>
	/// a construct to return errors and warnings from grammar reader.
	/// </summary>
	/// <remarks>
	/// This is used to prevent grammar reader from having reference to
	/// a controller object.
	/// </remarks>
	public interface GrammarReaderController
	{
		/// <summary>
		/// Report problems at a source location.
		/// </summary>
		void error(string msg, IXmlLineInfo location);
		void warning(string msg, IXmlLineInfo location);
	}
}
