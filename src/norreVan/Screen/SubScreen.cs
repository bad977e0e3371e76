/*
 * Builds a sub-screen fragment: a scrolling content area under an optional title bar with an icon,
 * a label, and back and menu buttons. It also fetches the screen's content from a URL. The
 * constructors read the options, and OnCreate builds the views from them. LoadContent fetches text
 * or JSON on a background thread and stores it in ContentResponse. On the main thread it then
 * calls RenderContent if the fragment is created, or shows a retry panel if the request failed.
 * Dispose aborts the tracked requests and detaches the layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using quanerel.norreVan.Widget;
using quanerel.Core;
using quanerel.Core.Utilities;
using Newtonsoft.Json.Linq;

namespace quanerel.norreVan.Screen
{

	/**
	 * @class quanerel.norreVan.Screen.SubScreen
	 */
	public class SubScreen : quanerelScreenFragment
	{

		#region Instance variables

		/// <summary>
		/// The address of the latest load, which differs from ContentUrl when LoadContent(string)
		/// is given another URL; retry prefers it.
		/// </summary>
		protected string CurrentContentUrl;
		public string ContentUrl { get; set; }
		/// <summary>
		/// Only "JSON" selects the JSON request; any other value, including this default, fetches
		/// plain text.
		/// </summary>
		public string ContentType = "STRING";
		public CachingMode ContentCachingMode = CoreGlobals.DefaultCacheMode;
		/// <summary>
		/// Holds a JObject or a string depending on ContentType; it is cleared at the start of each
		/// load and when a retry is shown.
		/// </summary>
		protected object ContentResponse;
		protected Dictionary<string, string> Text = new Dictionary<string, string>();

		protected RelativeLayout TitleBar;
		protected Widget.TextView TitleBarLabel;
		protected ImageView TitleBarIcon;
		protected Widget.TextView TitleBarIconGlyph;
		protected ScrollView ContentScroller;

		/// <summary>
		/// Every request started by LoadContent is added here under a lock; entries are cleared
		/// only in Dispose, after being aborted.
		/// </summary>
		protected List<HttpWebRequest> Requests;

		protected Dictionary<string, object> ButtonStyles;
		public SubScreenReference SubScreenReference;

		/// <summary>
		/// Hides the base Options; the constructor replaces null with an empty dictionary, so later
		/// code indexes it freely.
		/// </summary>
		public new Dictionary<string, object> Options { get; set; }

		/// <summary>
		/// Cleared in the request callback right after rendering is queued, not after rendering
		/// runs.
		/// </summary>
		protected bool LoadingContent;

		protected bool IncludeTitleBar = true;
		protected bool IncludeMenu = true;
		protected bool IncludeBack = true;

		#endregion

		#region Constructors

		public SubScreen () : this(null, null)
		{
		}

		public SubScreen(string contentUrl) : this(contentUrl, null)
		{
		}

		public SubScreen(Dictionary<string, object> options) : this(null, options)
		{
		}

		public SubScreen(string contentUrl, Dictionary<string, object> options)
		{
			CurrentContentUrl = ContentUrl = contentUrl;

			Options = options;

			if (Options == null)
			{
				Options = new Dictionary<string, object>();
			}

			// A missing key means true; a present key must hold a bool or the cast throws, e.g.
			// {"includeBack": false} gives false.
			IncludeBack = !Options.ContainsKey("includeBack") || (bool) Options["includeBack"];
			IncludeMenu = !Options.ContainsKey("includeMenu") || (bool) Options["includeMenu"];

			Text.Add("title", MobileApp.LanguageManager.Get("subScreen.title"));

			Requests = new List<HttpWebRequest>();
			ContentResponse = null;
		}

		#endregion

		#region Methods

		public override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			// A non-null "name" option overrides the localized default title; it must be a string.
			if (Options.ContainsKey("name") && Options["name"] != null)
			{
				Text["title"] = (string) Options["name"];
			}

			ContentScroller = new ScrollView(Activity);
			MobileApp.StyleManager.ApplyStyles(ContentScroller, "SubScreenContent", Layout);

			// Without a title bar, the style's top margin is zeroed so content starts at the top
			// of the layout.
			if (!IncludeTitleBar)
			{
				var layoutParams = (RelativeLayout.LayoutParams) ContentScroller.LayoutParameters;
				layoutParams.TopMargin = 0;
			}

			// The scroller is added before the title bar, so the bar is drawn above it.
			Layout.AddView(ContentScroller);

			// Title Bar
			if (IncludeTitleBar)
			{
				TitleBar = new RelativeLayout(Activity);
				MobileApp.StyleManager.ApplyStyles(TitleBar, "TitleBar", Layout);

				// A glyph icon takes precedence; when it is present, no ImageView is created and
				// TitleBarIcon stays null.
				if (Options.ContainsKey("glyphIcon"))
				{
					TitleBarIconGlyph = new Widget.TextView(Activity) {Text = MobileApp.StyleManager.Glyph((string) Options["glyphIcon"])};
						
					MobileApp.StyleManager.ApplyStyles(TitleBarIconGlyph, "GlyphIcon TitleBarIcon", TitleBar);
					TitleBar.AddView(TitleBarIconGlyph);
				}
				else
				{
					TitleBarIcon = new ImageView(Activity);
					
					if (Options.ContainsKey("icon"))
					{
						// The path is the style's ImageContainer value followed by the icon name;
						// if the read returns null, the ImageView stays empty.
						var imageData = FileUtilities.Read((string) MobileApp.StyleManager.Get("TitleBarIcon", "ImageContainer") + Options["icon"]);
						if (imageData != null)
						{
							TitleBarIcon.SetImageDrawable(Drawable.CreateFromStream(new MemoryStream(imageData), null));
						}
					}

					MobileApp.StyleManager.ApplyStyles(TitleBarIcon, "TitleBarIcon", TitleBar);
					TitleBar.AddView(TitleBarIcon);
				}

				// Newlines become spaces so the title fits on one label line.
				TitleBarLabel = new Widget.TextView(Activity) {Text = Text["title"].Replace('\n', ' ')};
				MobileApp.StyleManager.ApplyStyles(TitleBarLabel, "TitleBarLabel", TitleBar);
				TitleBar.AddView(TitleBarLabel);
				
				// Back is shown only when HomeScreen holds more than one sub-screen.
				IncludeBack = IncludeBack && HomeScreen.Instance.SubScreens.Count > 1;

				if (IncludeMenu || IncludeBack)
				{
					var titleBarButtons = new RelativeLayout(Activity);
					var titleBarButtonsStyles = MobileApp.StyleManager.ApplyStyles(titleBarButtons, "TitleBarButtons", TitleBar);
					TitleBar.AddView(titleBarButtons);

					var titleBarButtonSpacing = 0;
					if (titleBarButtonsStyles.ContainsKey("HorizontalSpacing"))
					{
						titleBarButtonSpacing = (int) titleBarButtonsStyles["HorizontalSpacing"];
					}

					var totalTitleBarButtonWidth = 0;

					if (IncludeBack)
					{
						var titleBarButton = new Button(Activity);
						titleBarButton.SetIncludeFontPadding(false);
						MobileApp.StyleManager.ApplyStyles(titleBarButton, "GlyphIcon GlyphIcon.ArrowLongLeft TitleBarButton TitleBarButtonBack", titleBarButtons);

						var rlp = (RelativeLayout.LayoutParams) titleBarButton.LayoutParameters;
						rlp.LeftMargin = titleBarButtonSpacing;
						titleBarButtons.AddView(titleBarButton);

						// Counts spacing on both sides of the button, e.g. spacing 10 and width 40
						// give 60.
						totalTitleBarButtonWidth += titleBarButtonSpacing + ((RelativeLayout.LayoutParams) titleBarButton.LayoutParameters).Width + titleBarButtonSpacing;

						titleBarButton.Click += delegate
						{
							HomeScreen.Instance.Back();
						};
					}

					if (IncludeMenu)
					{
						var titleBarButton = new Button(Activity);
						titleBarButton.SetIncludeFontPadding(false);
						MobileApp.StyleManager.ApplyStyles(titleBarButton, "GlyphIcon GlyphIcon.Menu TitleBarButton TitleBarButtonMenu", titleBarButtons);

						var rlp = (RelativeLayout.LayoutParams) titleBarButton.LayoutParameters;
						// With back present the menu button starts after it: continuing the
						// example, its margin is 60 and the total becomes 60+40+10=110.
						rlp.LeftMargin = !IncludeBack ? titleBarButtonSpacing : totalTitleBarButtonWidth;
						titleBarButtons.AddView(titleBarButton);

						// Without back the leading spacing is counted here instead, e.g.
						// 10+40+10=60.
						totalTitleBarButtonWidth += (!IncludeBack ? titleBarButtonSpacing : 0) + ((RelativeLayout.LayoutParams) titleBarButton.LayoutParameters).Width + titleBarButtonSpacing;

						titleBarButton.Click += delegate
						{
							HomeScreen.Instance.HideKeyboard();
							HomeScreen.Instance.ToggleCurrentNavigationMenu();
						};
					}

					// Shifts whichever icon exists and the label right by the full button width so
					// they do not overlap the buttons.
					if (TitleBarIconGlyph != null)
					{
						((RelativeLayout.LayoutParams) TitleBarIconGlyph.LayoutParameters).LeftMargin += totalTitleBarButtonWidth;
					}
					else
					{
						((RelativeLayout.LayoutParams) TitleBarIcon.LayoutParameters).LeftMargin += totalTitleBarButtonWidth;
					}
					((RelativeLayout.LayoutParams) TitleBarLabel.LayoutParameters).LeftMargin += totalTitleBarButtonWidth;
				}

				Layout.AddView(TitleBar);
			}
		}

		/// <summary>
		/// Subclasses override this; the base returns false.
		/// </summary>
		public virtual bool HandleBack()
		{
			return false;
		}

		protected virtual void LoadContent()
		{
			LoadContent(ContentUrl);
		}

		protected virtual void LoadContent(string contentUrl)
		{
			// Set before the background work starts, so a retry sees the new address even if the
			// request fails.
			CurrentContentUrl = contentUrl;

			RunOnBackgroundThread(delegate
			{
				// A null URL starts no request and leaves LoadingContent unchanged.
				ContentResponse = null;

				if (CurrentContentUrl != null)
				{
					LoadingContent = true;

					if (ContentType == "JSON")
					{
						lock (Requests) Requests.Add(MobileApp.RequestManager.GetJSON(CurrentContentUrl, delegate(bool success, JObject json, string message)
						{
							// Response handling is moved to the main thread because RenderContent
							// and the retry panel touch views.
							RunOnMainThread(delegate
							{
												
								if (success)
								{
									ContentResponse = json;

									// If the fragment is not created yet, the response is only
									// stored in ContentResponse.
									if (Created)
									{
										RenderContent();
									}
								}
								else
								{
									RetryLoadingContent();
								}
							});

							LoadingContent = false;
						}, ContentCachingMode));
					}
					else
					{
						lock (Requests) Requests.Add(MobileApp.RequestManager.GetString(CurrentContentUrl, delegate(bool success, string responseText, string message)
						{
							RunOnMainThread(delegate
							{
												
								if (success)
								{
									ContentResponse = responseText;

									if (Created)
									{
										RenderContent();
									}
								}
								else
								{
									RetryLoadingContent();
								}
							});

							LoadingContent = false;
						}, ContentCachingMode));
					}
				}
			});
		}

		/// <summary>
		/// The base renders nothing and returns false; subclasses read ContentResponse here.
		/// </summary>
		protected virtual bool RenderContent()
		{
			return false;
		}


		protected virtual void RetryLoadingContent()
		{
			// Already called on the main thread from the load callback, but wrapped again so other
			// callers may use any thread.
			RunOnMainThread(delegate
			{
				ContentResponse = null;

				HideScreenLoading();

				var retry = new RelativeLayout(Activity);

				MobileApp.StyleManager.ApplyStyles(retry, "RetryLoadingContent", Layout);

				if (TitleBar != null)
				{
					var rlp = (RelativeLayout.LayoutParams) retry.LayoutParameters;
					// Pushes the retry panel below the title bar by the bar's layout height.
					rlp.TopMargin += ((RelativeLayout.LayoutParams) TitleBar.LayoutParameters).Height;
				}

				Layout.AddView(retry);

				var retryText = new Widget.TextView(Activity) {Text = MobileApp.LanguageManager.Get("subScreen.loadingContentFailed")};
				MobileApp.StyleManager.ApplyStyles(retryText, "RetryLoadingContentText", retry);
				retry.AddView(retryText);

				var retryButton = new Button(Activity) {Text = MobileApp.LanguageManager.Get("RETRY")};
				MobileApp.StyleManager.ApplyStyles(retryButton, "Button RetryLoadingContentButton", retry);
				retry.AddView(retryButton);

				retryButton.Click += delegate
				{
					// The panel is removed before reloading, so a further failure adds a fresh
					// panel rather than stacking on this one.
					Layout.RemoveView(retry);

					ShowScreenLoading();

					LoadContent(CurrentContentUrl != null ? CurrentContentUrl : ContentUrl);
				};
			});
		}

		public void SetTitle(string title)
		{
			Text["title"] = title;

			if (TitleBarLabel != null)
			{
				TitleBarLabel.Text = title.Replace('\n', ' ');
			}
		}

		public void SetIcon(string icon)
		{
			// Stored in Options even before the views exist, so OnCreate picks it up; a later
			// unreadable file shows a transparent drawable.
			Options["icon"] = icon;

			if (TitleBarIcon != null)
			{
				var imageData = FileUtilities.Read((string) MobileApp.StyleManager.Get("TitleBarIcon", "ImageContainer") + Options["icon"]);
				if (imageData != null)
				{
					TitleBarIcon.SetImageDrawable(Drawable.CreateFromStream(new MemoryStream(imageData), null));
				}
				else
				{
					TitleBarIcon.SetImageDrawable(new ColorDrawable(Color.Transparent));
				}
			}
		}

		/// <summary>
		/// The drawable is not stored in Options, so OnCreate does not reapply it.
		/// </summary>
		public void SetIcon(Drawable icon)
		{
			if (TitleBarIcon != null)
			{
				TitleBarIcon.SetImageDrawable(icon);
			}
		}

		public void SetIconGlyph(string icon)
		{
			// If the bar was built with an image icon, TitleBarIconGlyph is null and only the
			// option changes.
			Options["glyphIcon"] = icon;

			if (TitleBarIconGlyph != null)
			{
				TitleBarIconGlyph.Text = MobileApp.StyleManager.Glyph(icon);
			}
		}

		/// <summary>
		/// Each abort has its own try so one failure does not stop the rest, and the outer try lets
		/// base.Dispose run even if cleanup throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (Requests != null)
				lock (Requests)
				{
					foreach (var request in Requests)
					{
						try
						{
							request.Abort();
						}
						catch (Exception)
						{
							// ignore
						}
					}

					Requests.Clear();
				}

				if (Layout != null)
				{
					Layout.ClearAnimation();
				}

				if (Layout != null && Layout.Parent != null)
				{
					((ViewGroup) Layout.Parent).RemoveView(Layout);
				}

				// Removes the fragment while tolerating a lost state, and runs even if the layout
				// was already detached.
				Activity.FragmentManager.BeginTransaction().Remove(this).CommitAllowingStateLoss();
			}
			catch (Exception)
			{
				// ignore
			}

			base.Dispose(disposing);
		}

		#endregion
	}
}
