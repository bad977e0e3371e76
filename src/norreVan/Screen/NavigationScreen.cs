/*
 * Builds a navigation menu from JSON content. Once a content response exists, its menuStyle,
 * menuClass and updateNavigationMenu values are copied into Options, and its items array becomes a
 * grid or list menu inside the content scroller. Choosing an item passes that item's attributes to
 * HomeScreen.Instance.ExecuteAction. Counts come from HomeScreen's stored NavigationCounts, or a
 * refresh is requested, and they reach the menu through NavigationCountsLoaded.
 */
using System.Collections.Generic;
using Android.Views;
using Android.OS;
using Android.Widget;
using Newtonsoft.Json.Linq;
using quanerel.norreVan.Widget;
using quanerel.norreVan.Utilities;
using quanerel.Core;
using quanerel.Core.Utilities;
using static quanerel.Core.MobileApp;

namespace quanerel.norreVan.Screen
{
	public class NavigationScreen : SubScreen
	{
		private Menu NavigationMenu = null;
		public JArray NavigationItems = null;
		protected JObject NavigationCounts = null;
		
		public NavigationScreen() : this(null, null) {}
		public NavigationScreen(string content) : this(content, null) {}
		public NavigationScreen(Dictionary<string, object> options) : this(null, options) {}
		/// <summary>
		/// Every other constructor ends here, so every instance expects JSON content with normal
		/// caching.
		/// </summary>
		public NavigationScreen(string content, Dictionary<string, object> options) : base(content, options) {
			ContentType = "JSON";
			ContentCachingMode = quanerel.Core.CachingMode.Normal;
		}
		
		public override void OnCreate(Bundle bundle) {
			base.OnCreate(bundle);
			// A SettingsScreen skips LoadContent here, but RenderContent still runs and shows the
			// loading state while no response exists.
			if(!(this is SettingsScreen))
				LoadContent();
			RenderContent();
		}

		protected override bool RenderContent() {
		 	bool rendered = false;
			
			RunOnMainThread(() => {
				// With no response yet, only the loading indicator shows and rendered stays false.
				if(ContentResponse == null) {
					ShowScreenLoading();
					return;
				}
	
				HideScreenLoading();
				
				// get the style from the content
				JObject ContentObject = (JObject) ContentResponse;
				// Content values override options given to the constructor: options menuStyle
				// "list" with content menuStyle "grid" yields a grid.
				if(ContentObject["menuStyle"] != null)
					if(Options.ContainsKey("menuStyle"))
						Options["menuStyle"] = (string) ContentObject["menuStyle"];
					else
						Options.Add("menuStyle", (string) ContentObject["menuStyle"]);
				if(ContentObject["menuClass"] != null)
					if(Options.ContainsKey("menuClass"))
						Options["menuClass"] = (string) ContentObject["menuClass"];
					else
						Options.Add("menuClass", (string) ContentObject["menuClass"]);
				if(ContentObject["updateNavigationMenu"] != null)
					if(Options.ContainsKey("updateNavigationMenu"))
						Options["updateNavigationMenu"] = (bool) ContentObject["updateNavigationMenu"];
					else
						Options.Add("updateNavigationMenu", (bool) ContentObject["updateNavigationMenu"]);
				
				// pull out the navigation items
				NavigationItems = (JArray) ContentObject["items"];
				
				// style this container
				StyleManager.ApplyStyles(ContentScroller, "NavigationScreenContent", Layout);
				
				// determine the type of menu to use
				string MenuStyle = "LIST";
				// ToUpper makes the match case-insensitive, and any value other than GRID, such as
				// "tiles", falls back to a list.
				if(Options.ContainsKey("menuStyle"))
					MenuStyle = ((string)Options["menuStyle"]).ToUpper();
				
				if(MenuStyle == "GRID")
					NavigationMenu = new GridMenu(Activity, NavigationItems) { Styles = "Menu GridMenu" + (Options.ContainsKey("menuClass") ? " " + (string) Options["menuClass"] : "") };
				else
					NavigationMenu = new ListMenu(Activity, NavigationItems) { Styles = "Menu ListMenu" + (Options.ContainsKey("menuClass") ? " " + (string) Options["menuClass"] : "") };
				NavigationMenu.Render(ContentScroller);
				NavigationMenu.Select += (object sender, System.EventArgs e) => {
					// The menu collapses only when ExecuteAction returns true.
					if(HomeScreen.Instance.ExecuteAction(((MenuItem) sender).Attributes)) { 
						NavigationMenu.Toggle(false); 
					}
				};
				
				// make the menu full-width
				((RelativeLayout.LayoutParams) NavigationMenu.LayoutParameters).Width = ViewGroup.LayoutParams.MatchParent;
				
				// make the menu size just itself
				((RelativeLayout.LayoutParams) NavigationMenu.LayoutParameters).Height = ViewGroup.LayoutParams.WrapContent;
				
				// show the menu
				ContentScroller.AddView(NavigationMenu);
				
				// show the counts if counts were already loaded
				if(HomeScreen.Instance.NavigationCounts != null)
					NavigationCountsLoaded(HomeScreen.Instance.NavigationCounts);
				else
					HomeScreen.Instance.RefreshNavigationCounts();
				
				// should we update the navigation menu
				if(Options.ContainsKey("updateNavigationMenu") && (bool) Options["updateNavigationMenu"])
					HomeScreen.Instance.AddNavigationMenu(this);
				
			 	rendered = true;
			 });
			
			return rendered;
		}

		public override void NavigationCountsLoaded(JObject counts) {
			// Counts are kept even before the menu exists, but only an existing menu is updated.
			NavigationCounts = counts;
			if(NavigationMenu != null)
				NavigationMenu.UpdateCounts(NavigationCounts);
		}
	}
}
