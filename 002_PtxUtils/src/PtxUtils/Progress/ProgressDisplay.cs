/*
 * Interface receiving progress text and a double progress value.
 */
namespace PtxUtils.Progress
{
	public interface ProgressDisplay
	{
		void SetProgressText(string text);
		void SetProgressValue(double val);
	}
}
