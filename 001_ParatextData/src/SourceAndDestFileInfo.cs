/*
 * Pairs source and destination file details with their comparison state, an include flag and
 * tooltip text.
 */
namespace Paratext.Data
{
	public class SourceAndDestFileInfo
	{
		public override string ToString()
		{
			// A null file leaves its side empty.
			return SourceFile?.ToString() + "|||" + DestFile?.ToString();
		}
		public PtwFileInfo SourceFile = new PtwFileInfo();
		public PtwFileInfo DestFile = new PtwFileInfo();

		public bool IncludeThisFile;

		public PtwFileComparisonStates ComparisonResult = PtwFileComparisonStates.Undetermined;
		public string ToolTipInfo = "";
	}
}
