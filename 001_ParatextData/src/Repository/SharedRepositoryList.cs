/*
 * Gives a list of shared repositories a fixed XML root element name for serialization.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Paratext.Data.Repository
{
	[XmlRoot("SharedRepositoryList")]
	public class SharedRepositoryList : List<SharedRepository>
	{
	}
}
