/*
 * Callback interface receiving usage events: navigation, context menus, button clicks, help
 * searches with their HelpSearchResult, and feature use.
 */
namespace PtxUtils
{
	public interface IUsageTrackingCallbackHandler
	{
		void TrackBeforeNavigate(object sender, string targetLink);
		void TrackContextMenu(object owner, object menu);
		void TrackButtonClick(object button);
		void TrackHelpItemSearch(string searchText, HelpSearchResult searchResult);
		void TrackHelpMenuSearch(string searchText);
		void TrackFeatureUse(string itemType, string itemName, string itemAction, string uiName);
	}
}
