/*
 * Settings contract holding memento data and two flags, with a SafeSave method.
 */
namespace PtxUtils
{
	public interface IPtxUtilsSettings
	{
		SerializableStringDictionary MementoData { get; set; }
		bool UpgradeNeeded { get; set; }
		bool EnableFormSnapping { get; set; }
		void SafeSave();
	}
}
