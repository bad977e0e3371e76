/*
 * Hosts the app's launcher activity: it shows a splash logo while MobileApp initializes on a
 * background thread, then sends the user to the register or login activity. After login it builds
 * the title bar, content area and toolbar, and manages a history stack of sub-screens.
 * LoadSubScreen creates each screen from its type name, appends its reference to SubScreens, adds
 * it as a fragment, and swaps layouts once the screen raises Ready. Back pops that stack and
 * reuses or recreates the previous screen. The ScreenTransition flag is held during swaps, and a
 * Back call arriving mid-swap is replayed when the flag clears. Two timers, started on resume and
 * stopped on pause or logout, validate the session and push refreshed navigation counts to every
 * live sub-screen.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Android.OS;
using Android.Graphics;
using Android.Provider;
using Android.Util;

using Orientation = Android.Content.Res.Orientation;

using quanerel.Core;
using quanerel.Core.DataSources;
using quanerel.norreVan.Utilities;
using quanerel.norreVan.Widget;


namespace quanerel.norreVan.Screen
{
	/// <summary>
	/// Declaring these configuration changes makes Android deliver them to the running activity
	/// instead of recreating it, so the view tree and the SubScreens stack survive rotation and
	/// keyboard changes.
	/// </summary>
	[Activity (MainLauncher = true, ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class HomeScreen : quanerelScreenActivity
	{
		/// <summary>
		/// Pre-incremented before use, so the first sub-screen reference gets id 1. Ids also form
		/// the fragment tags, and being static they keep counting across logouts.
		/// </summary>
		public static int IdSequence = 0;
		public static HomeScreen Instance;
		
		/// <summary>
		/// Screen whose layout is showing. In animated swaps it changes only when the incoming
		/// animation ends, so during an animation it still points at the outgoing screen.
		/// </summary>
		public SubScreen CurrentScreen;
		public FlyOutMenu CurrentNavigationMenu;
		/// <summary>
		/// History stack: the last entry is the newest screen. Entries can outlive their fragment,
		/// in which case Fragment is null and Back rebuilds the screen from Screen, Content and
		/// Options.
		/// </summary>
		public List<SubScreenReference> SubScreens;
		
		private ImageView SplashLogo;
		
		public RelativeLayout ContentContainer;
		private View TitleBar;
		private ImageView TitleBarLogo;
		private View TitleBarBorder;
		private RelativeLayout Toolbar;
		
		/// <summary>
		/// Both timers are null whenever they are stopped. OnResume creates them and OnPause and
		/// Logout stop and drop them, so no tick fires while the activity is in the background.
		/// </summary>
		private Timer SessionInterval;
		private Timer CountsInterval;
		
		/// <summary>
		/// Set by LoginComplete and cleared by Logout; OnResume starts the timers only while it is
		/// true.
		/// </summary>
		private bool LoggedIn = false;
		/// <summary>
		/// One-shot request consumed by the next OnResume to build the home chrome and load the
		/// Home screen.
		/// </summary>
		private bool ShowHome = false;
		/// <summary>
		/// Guards RenderHome so the title bar and toolbar are built once per activity; Logout does
		/// not reset it.
		/// </summary>
		private bool HomeRendered = false;
		
		/// <summary>
		/// Last navigation counts received successfully; failed refreshes leave it unchanged.
		/// </summary>
		public JObject NavigationCounts;
		
		private bool _screenTransition = false;
		/// <summary>
		/// True while a screen swap is in progress; LoadSubScreen sets it and every swap path
		/// clears it when done.
		/// </summary>
		private bool ScreenTransition {
			get {
				return _screenTransition;
			}
			
			// Acts only on a real change. Clearing the flag runs the pending completion action,
			// for example the Back call deferred in Back. Either change then drops the stored
			// action, so an action queued before a new swap starts is discarded rather than
			// carried over.
			set {
				if (_screenTransition != value) {
					_screenTransition = value;
					if (!_screenTransition && ScreenTransitionComplete != null) {
						ScreenTransitionComplete ();
					}
					ScreenTransitionComplete = null;
				}
			}
		}
		private Action ScreenTransitionComplete;
		/// <summary>
		/// Decided once in OnCreate; false makes every swap immediate, with no animation.
		/// </summary>
		private bool ScreenTransitionAnimated = true;
		
		public HomeScreen ()
		{
			Instance = this;
			SubScreens = new List<SubScreenReference>();

			
			// Removes this object from finalization, so no finalizer runs for it.
			GC.SuppressFinalize(this);
			// Lets other code reach this activity through MobileApp.MainScreen.
			MobileApp.MainScreen = this;
		}
		
		protected override void OnCreate (Bundle bundle) {
			base.OnCreate (bundle);
			
			// Detect display density
			LayoutHelper.Density = Resources.DisplayMetrics.Density;
			// The shorter screen side decides animation. For example, 480×800 gives 480, which is
			// not above 480, so swaps are immediate and DeviceAge becomes LEGACY; 720×1280 gives
			// 720, so swaps animate.
			ScreenTransitionAnimated = Math.Min (Resources.DisplayMetrics.WidthPixels, Resources.DisplayMetrics.HeightPixels) > 480;
			if (!ScreenTransitionAnimated) {
				MobileApp.DeviceAge = "LEGACY";
			}
			
			// Show launch screen while initializing app
			SplashLogo = new ImageView(this);
			// The splash is sized from Globals and centered in the root layout until
			// initialization finishes.
			SplashLogo.LayoutParameters = new RelativeLayout.LayoutParams (LayoutHelper.GetDP (Globals.SplashLogoWidth), LayoutHelper.GetDP (Globals.SplashLogoHeight));
			((RelativeLayout.LayoutParams) SplashLogo.LayoutParameters).AddRule (LayoutRules.CenterInParent);
			SplashLogo.SetScaleType (ImageView.ScaleType.FitCenter);
			SplashLogo.SetImageDrawable (Resources.GetDrawable (Resource.Drawable.Splash));
			
			Layout.AddView(SplashLogo);
			
			// Initialization and density detection run off the UI thread; every view change is
			// posted back through RunOnMainThread, because Android views may only be touched on
			// the main thread.
			RunOnBackgroundThread (delegate() {
                MobileApp.Initialize();
                
                // Detect display density
                switch (Resources.DisplayMetrics.DensityDpi)
                {
                    // The suffix chosen here is handed to StyleManager; Tv density shares the
                    // high-density suffix.
                    case DisplayMetricsDensity.Low:     MobileApp.StyleManager.ScaleSuffix = ".LDPI"; break;
                    case DisplayMetricsDensity.Medium:  MobileApp.StyleManager.ScaleSuffix = ".MDPI"; break;
                    case DisplayMetricsDensity.Tv:
                    case DisplayMetricsDensity.High:    MobileApp.StyleManager.ScaleSuffix = ".HDPI"; break;
                    case DisplayMetricsDensity.Xhigh:   MobileApp.StyleManager.ScaleSuffix = ".XHDPI"; break;
                    // Other densities are matched by raw dpi: 480 selects .XXHDPI and 640 selects
                    // .XXXHDPI. Any other value leaves ScaleSuffix as it was. The catch builds the
                    // suffix from the density factor instead, so a factor of 2 would give ".2X".
                    default:
                        // Android Sdk < 16 doesn't have XXHDPI or XXXHDPI constant, but these are still valid values for density in Android 4.1+
                        try {
                            int density = (int) Resources.DisplayMetrics.DensityDpi;
                            if (density == 480) {
                                MobileApp.StyleManager.ScaleSuffix = ".XXHDPI";
                            } else if (density == 640) {
                                MobileApp.StyleManager.ScaleSuffix = ".XXXHDPI";
                            }
                        } catch (System.Exception e) {
                            MobileApp.StyleManager.ScaleSuffix = "." + LayoutHelper.Density + "X";
                        }
                        break;
                }
                
				// Both branches start a separate activity. The home chrome is only built later, in
				// OnResume, after LoginComplete has set the flags.
				RunOnMainThread (delegate {
					// Remove launch screen.
					Layout.RemoveView (SplashLogo);
                    UpdateWindowBackground ();
					
					// If not logged in, only show register/login screens. Otherwise, show the app's home screen.
					if (!MobileApp.AuthenticationManager.Registered ()) {
						ShowRegister ();
					} else {
						ShowLogin ();
					}
				});
			});
		}
		
		/// <summary>
		/// The current screen gets first refusal through HandleBack. With more than one stacked
		/// screen the stack is popped; otherwise the task moves to the background and the activity
		/// is not finished.
		/// </summary>
		public override void OnBackPressed () {
			if (CurrentScreen == null || !CurrentScreen.HandleBack ()) {
				if (SubScreens.Count > 1) {
					Back ();
				} else {
					MoveTaskToBack (true);
				}
			}
		}
		
		/// <summary>
		/// Stopping the timers here pairs with OnResume recreating them, so one pause/resume cycle
		/// never leaves two timers running.
		/// </summary>
		protected override void OnPause () {
			base.OnPause ();
			
			if (SessionInterval != null) {
				SessionInterval.Stop ();
				SessionInterval = null;
			}
			if (CountsInterval != null) {
				CountsInterval.Stop ();
				CountsInterval = null;
			}
		}
		
		protected override void OnResume () {
			base.OnResume ();
			
			// First resume after login: build the chrome, load Home with a cleared stack, then
			// start the timers from a background thread. After 500 ms each PreCacheUrls entry is
			// requested with normal caching and the response is not used here.
			if (LoggedIn && ShowHome) {
				RunOnMainThread (delegate {
                    UpdateWindowBackground ();
                    
					// Render home screen
					RenderHome ();
					
					// Go to home tab
					LoadSubScreen (CoreGlobals.CoreScreens["Home"].Screen, CoreGlobals.CoreScreens["Home"].Content, CoreGlobals.CoreScreens["Home"].Options, true);
					
					RunOnBackgroundThread (delegate {
						// Start interval for validating session and refreshing navigation counts
						SessionInterval = SetInterval (CoreGlobals.SessionIntervalTime, ValidateSession);
						CountsInterval = SetInterval (CoreGlobals.CountsIntervalTime, RefreshNavigationCounts);
						
						// Alright, let's get down to business
						SetTimeout (500, false, delegate {
							// Pre-cache data
							foreach (string cacheUrl in CoreGlobals.PreCacheUrls) {
								MobileApp.RequestManager.GetString (cacheUrl, null, CachingMode.Normal);
							}
						});
					});
				});
				
				// Reset right after queuing the work, so later resumes take the lighter branch
				// below.
				ShowHome = false;
				GC.Collect (GC.MaxGeneration);
				
			} else if (LoggedIn) {
				// Start interval for validating session and refreshing navigation counts
				SessionInterval = SetInterval (CoreGlobals.SessionIntervalTime, ValidateSession);
				// Later resumes restart the timers and also run one immediate session check and
				// count refresh, instead of waiting for the first tick.
				CountsInterval = SetInterval (CoreGlobals.CountsIntervalTime, RefreshNavigationCounts);
				
				ValidateSession ();
				RefreshNavigationCounts ();
				
				GC.Collect (0);
			}
		}
		
		/// <summary>
		/// Disposes the fragment of every stacked screen except the current one, then lets the
		/// current screen shed its own data. Each step swallows its exceptions so one failure
		/// cannot stop the rest.
		/// </summary>
		public override void OnLowMemory () {
			try {
				base.OnLowMemory ();
			} catch (System.Exception e) {}
			
			// Force dispose views and data
			for (int i = 0; i < SubScreens.Count; ++i) {
				SubScreenReference subScreenReference = SubScreens[i];
				
				if (subScreenReference.Fragment != null && subScreenReference.Fragment != CurrentScreen) {
					try {
						subScreenReference.Fragment.Dispose ();
						subScreenReference.Fragment = null;
						// Storing the cleared entry back means a later Back sees a null Fragment
						// and recreates the screen through LoadSubScreen with its saved Screen,
						// Content and Options.
						SubScreens[i] = subScreenReference;
					} catch (System.Exception e) {}
				}
			}
			if (CurrentScreen != null) {
				try {
					CurrentScreen.OnLowMemory ();
				} catch (System.Exception e) {}
			}
			
			GC.Collect (GC.MaxGeneration);
		}
		
		/// <summary>
		/// Touches reaching the activity are forwarded to the active fly-out menu. Returning false
		/// reports the event as not consumed.
		/// </summary>
		public override bool OnTouchEvent (MotionEvent touch) {
			if (CurrentNavigationMenu != null) {
				CurrentNavigationMenu.OnTouchEvent (touch);
			}
			return false;
		}
		
		// Register & Login
		public void ShowRegister () {
			RunOnMainThread (delegate {
				Intent intent = new Intent (this, typeof (RegisterScreen));
				StartActivity (intent);
			});
		}
		public void ShowLogin () {
			ShowLogin (false);
		}
		/// <summary>
		/// With sessionExpired, the login activity receives a localized PostLoadAlert message in
		/// its extras.
		/// </summary>
		public void ShowLogin (bool sessionExpired) {
			RunOnMainThread (delegate {
				Intent intent = new Intent (this, typeof (LoginScreen));
				
				if (sessionExpired) {
					Bundle bundle = new Bundle ();
					bundle.PutString ("PostLoadAlert", MobileApp.LanguageManager.Get ("error.sessionExpired"));
					intent.PutExtras (bundle);
				}
				
				StartActivity (intent);
			});
		}
		
		/// <summary>
		/// Only sets flags; the home chrome appears on this activity's next OnResume, so this must
		/// be called before the activity resumes.
		/// </summary>
		public void LoginComplete () {
			LoggedIn = true;
			ShowHome = true;
		}
		
		// Logout
		public bool Logout () {
			return Logout (false);
		}
		/// <summary>
		/// Order matters: the timers stop first, so a pending ValidateSession tick cannot start a
		/// second logout. Then authentication is dropped, the data cache is cleared, each stacked
		/// fragment is disposed, its menu removed, and the stack emptied. Login opens after 500 ms.
		/// This always returns true.
		/// </summary>
		public bool Logout (bool sessionExpired) {
			ShowLoadingOverlay (MobileApp.LanguageManager.Get ("logout.pleaseWait"));
			
			// Stop intervals for validating session
			if (SessionInterval != null) {
				SessionInterval.Stop ();
				SessionInterval = null;
			}
			if (CountsInterval != null) {
				CountsInterval.Stop ();
				CountsInterval = null;
			}
			
			MobileApp.AuthenticationManager.Unauthenticate ();
			
			DataCache.ClearAsync (false);
            
			// Loop through subscreens
			for (int i = 0; i < SubScreens.Count; ++i) {
				SubScreenReference subScreenReference = SubScreens[i];
				
				if (subScreenReference.Fragment != null) {
					try {
						subScreenReference.Fragment.Dispose ();
					} catch (System.Exception e) {}
				}
				if (subScreenReference.NavigationMenu != null) {
					try {
						Layout.RemoveView (subScreenReference.NavigationMenu);
					} catch (System.Exception e) {}
				}
			}
			SubScreens.Clear ();
			CurrentScreen = null;
			
			GC.Collect (GC.MaxGeneration);
			
			ShowLoadingOverlay (MobileApp.LanguageManager.Get ("Done"));
			
			// Show login page
			SetTimeout (500, true, delegate {
				ShowLogin (sessionExpired);
				HideLoadingOverlay ();
			});
			
			LoggedIn = false;
			
			return true;
		}
		
		// Home Screen Rendering
		public void RenderHome () {
			RunOnMainThread (delegate {
				if (!HomeRendered) {
					TitleBar = new View (this);
					MobileApp.StyleManager.ApplyStyles (TitleBar, "TitleBar", Layout);
					Layout.AddView (TitleBar);

                    ContentContainer = new RelativeLayout (this);
					MobileApp.StyleManager.ApplyStyles (ContentContainer, "HomeContent", Layout);
					Layout.AddView (ContentContainer);
					
					TitleBarLogo = new ImageView (this);
					Layout.AddView (TitleBarLogo);
					MobileApp.StyleManager.ApplyStyles (TitleBarLogo, "Logo SmallLogo TitleBarLogo", Layout);
					
                    TitleBarBorder = new View (this);
                    MobileApp.StyleManager.ApplyStyles (TitleBarBorder, "TitleBarBorder", Layout);
                    Layout.AddView (TitleBarBorder);
                    
                    Toolbar = new RelativeLayout (this);
                    MobileApp.StyleManager.ApplyStyles (Toolbar, "HomeToolbar", Layout);
                    Layout.AddView (Toolbar);
                    
                    View ToolbarBorder = new View (this);
                    MobileApp.StyleManager.ApplyStyles (ToolbarBorder, "HomeToolbarBorder", Toolbar);
                    Toolbar.AddView (ToolbarBorder);
                    
                    RelativeLayout ToolbarButtons = new RelativeLayout (this);
                    MobileApp.StyleManager.ApplyStyles (ToolbarButtons, "HomeToolbarButtons", Toolbar);
                    Toolbar.AddView (ToolbarButtons);
					
					// Create home button
					Button ToolbarHomeButton = new Button(this);
					MobileApp.StyleManager.ApplyStyles (ToolbarHomeButton, "Button GlyphIcon GlyphIcon.Home HomeToolbarButton HomeToolbarHome", ToolbarButtons);
					ToolbarButtons.AddView (ToolbarHomeButton);
					
					// Create settings button
					Button ToolbarSettingsButton = new Button(this);
					MobileApp.StyleManager.ApplyStyles (ToolbarSettingsButton, "Button GlyphIcon GlyphIcon.Settings HomeToolbarButton HomeToolbarSettings", ToolbarButtons);
					ToolbarButtons.AddView (ToolbarSettingsButton);
					
					// Create help button
					Button ToolbarHelpButton = new Button(this);
					MobileApp.StyleManager.ApplyStyles (ToolbarHelpButton, "Button GlyphIcon GlyphIcon.Help HomeToolbarButton HomeToolbarHelp", ToolbarButtons);
					ToolbarButtons.AddView (ToolbarHelpButton);
					
					ToolbarHomeButton.Click += delegate {
						LoadSubScreen (CoreGlobals.CoreScreens["Home"].Screen, CoreGlobals.CoreScreens["Home"].Content, CoreGlobals.CoreScreens["Home"].Options, true);
					};
					ToolbarSettingsButton.Click += delegate {
						LoadSubScreen (CoreGlobals.CoreScreens["Settings"].Screen, CoreGlobals.CoreScreens["Settings"].Content, CoreGlobals.CoreScreens["Settings"].Options, true);
					};
					ToolbarHelpButton.Click += delegate {
						LoadSubScreen (CoreGlobals.CoreScreens["Help"].Screen, CoreGlobals.CoreScreens["Help"].Content, CoreGlobals.CoreScreens["Help"].Options, true);
					};
					
					HomeRendered = true;
				}
			});
		}
		
		// Navigation Menu
		public new void AddNavigationMenu (NavigationScreen navigationScreen) {
			int index = SubScreens.FindIndex(delegate(SubScreenReference subScreenReference) {
			    if (subScreenReference.Id == navigationScreen.SubScreenReference.Id) {
			        return true;
			    } else {
			        return false;
			    }
			});
			
			if (index != -1) {
				navigationScreen.SubScreenReference.NavigationMenu = new FlyOutMenu (this, navigationScreen.NavigationItems) {
					Styles = "Menu FlyOutMenu" + (navigationScreen.Options.ContainsKey ("navigationMenuClass") ? " " + ((string) navigationScreen.Options ["navigationMenuClass"]) : "")
				};
				navigationScreen.SubScreenReference.NavigationMenu.Render (Layout);
				((RelativeLayout.LayoutParams) navigationScreen.SubScreenReference.NavigationMenu.LayoutParameters).TopMargin = TitleBar.Height;
				((RelativeLayout.LayoutParams) navigationScreen.SubScreenReference.NavigationMenu.LayoutParameters).BottomMargin = Toolbar.Height;
				
				navigationScreen.SubScreenReference.NavigationMenu.ContentMenu.Select += delegate(object sender, EventArgs e) {
					MenuItem menuItem = (MenuItem) sender;
					ExecuteAction (menuItem.Attributes, index);
				};
				
				// Writes the reference, now holding its menu, back into the stack slot found
				// above.
				SubScreens [index] = navigationScreen.SubScreenReference;
	
				if (navigationScreen == CurrentScreen) {
					if (navigationScreen.Layout.Parent != null) {
						UpdateCurrentNavigationMenu ();
					}
				}
			}
			
		}
		/// <summary>
		/// Scans the whole stack and keeps the last non-null menu, so the menu belongs to the
		/// newest screen that has one, not necessarily the current screen. For example, with [Home
		/// with a menu, List, Detail] Home's menu stays shown. An unchanged menu is brought to the
		/// front so it stays above newly added content.
		/// </summary>
		public void UpdateCurrentNavigationMenu () {
			FlyOutMenu foundNavigationMenu = null;
			
			foreach (SubScreenReference subScreenReference in SubScreens) {
				if (subScreenReference.NavigationMenu != null) {
					foundNavigationMenu = subScreenReference.NavigationMenu;
				}
			}
			
			if (foundNavigationMenu != null) {
				if (CurrentNavigationMenu != foundNavigationMenu) {
					if (CurrentNavigationMenu != null) {
						Layout.RemoveView (CurrentNavigationMenu);
					}
					Layout.AddView (foundNavigationMenu);
					CurrentNavigationMenu = foundNavigationMenu;
				} else {
					CurrentNavigationMenu.BringToFront ();
				}
			} else if (CurrentNavigationMenu != null) {
				Layout.RemoveView (CurrentNavigationMenu);
				CurrentNavigationMenu = null;
			}
		}
		
		public void ToggleCurrentNavigationMenu () {
			if (CurrentNavigationMenu != null) {
				CurrentNavigationMenu.Toggle ();
			}
		}
		public void ToggleCurrentNavigationMenu (bool showMenu) {
			if (CurrentNavigationMenu != null) {
				CurrentNavigationMenu.Toggle (showMenu);
			}
		}
		
		// Screen controls
		public SubScreen LoadSubScreen (string screen, string content, Dictionary<string,object> options) {
			return LoadSubScreen (screen, content, options, false);
		}
		public SubScreen LoadSubScreen (string screen, string content, Dictionary<string,object> options, bool clearStack) {
			return LoadSubScreen (screen, content, options, clearStack, "FORWARD");
		}
		/// <summary>
		/// If the current screen is a ManagementScreen with pending changes, the user is asked to
		/// confirm. This returns null at once even if the user later confirms, so callers such as
		/// ExecuteAction treat the load as not having happened.
		/// </summary>
		public SubScreen LoadSubScreen (string screen, string content, Dictionary<string,object> options, bool clearStack, string transition) {
			if (CurrentScreen != null && CurrentScreen is ManagementScreen && ((ManagementScreen) CurrentScreen).PendingChanges) {
				string messageConfirm = MobileApp.LanguageManager.Get ("management.pendingChanges");
				Confirm (messageConfirm, null, delegate (bool confirm) {
					if (confirm) {
						LoadSubScreen (screen, content, options, clearStack, transition, true);
					}
				});
			
				return null;
				
			} else {
				return LoadSubScreen (screen, content, options, clearStack, transition, true);
			}
		}
		/// <summary>
		/// The flag goes up before any work, so Back calls made meanwhile are deferred. A cleared
		/// stack always uses FORWARD, whatever transition was passed.
		/// </summary>
		public SubScreen LoadSubScreen (string screen, string content, Dictionary<string,object> options, bool clearStack, string transition, bool confirmed) {
			// Prevent user from doing anything while other screens are animating
			ScreenTransition = true;
			
			SubScreen newScreen = null;
			
			if (clearStack) {
				transition = "FORWARD";
			}
			
			RunOnMainThread (delegate {
				try {
					// The screen type is resolved from Globals.ScreenNSPrefix plus the screen name
					// and built with (content, options). An unknown name makes Type.GetType return
					// null and CreateInstance throw, which lands in the catch and leads to the
					// error alert.
					newScreen = (SubScreen) Activator.CreateInstance (Type.GetType (Globals.ScreenNSPrefix + screen), content, options);
				} catch (System.Exception e) {
					newScreen = null;
					Console.WriteLine (e);
				}
				
				if (newScreen == null) {
					Alert (MobileApp.LanguageManager.Get ("error.subScreen"), MobileApp.LanguageManager.Get ("Error"), null);
					ScreenTransition = false;
				
				} else if (CurrentScreen == null || newScreen.GetType () != CurrentScreen.GetType () || newScreen.ContentUrl != CurrentScreen.ContentUrl) {
					// Reached only when nothing is showing, or when the type or ContentUrl differs
					// from the current screen; loading the same screen again goes to the final
					// else instead. The reference is pushed onto the stack before the fragment is
					// ready.
					newScreen.SubScreenReference = new SubScreenReference ();
					newScreen.SubScreenReference.Id = ++IdSequence;
                    newScreen.SubScreenReference.Screen = screen;
                    newScreen.SubScreenReference.Content = content;
                    newScreen.SubScreenReference.Options = options;
                    newScreen.SubScreenReference.Fragment = newScreen;
                    newScreen.SubScreenReference.NavigationMenu = null;
					SubScreens.Add(newScreen.SubScreenReference);
					
					// Runs once the screen raises Ready and picks one of four cases: cleared
					// stack, unanimated swap, BACK animation or FORWARD animation. The first
					// screen ever shown is placed directly with no animation.
					newScreen.Ready += delegate(object sender, EventArgs e) {
						if (CurrentScreen != null) {
							// Every other fragment is disposed and every menu removed. The stack
							// then restarts with only the new reference, and its layout is added
							// without animation.
							if (clearStack) {
								// Clear stack
								foreach (SubScreenReference subScreenReference in SubScreens) {
									if (subScreenReference.Fragment != null && subScreenReference.Fragment != newScreen) {
										try {
											subScreenReference.Fragment.Dispose ();
										} catch (System.Exception exc) {}
									}
									if (subScreenReference.NavigationMenu != null) {
										try {
											Layout.RemoveView (subScreenReference.NavigationMenu);
										} catch (System.Exception exc) {}
									}
								}
								SubScreens.Clear ();
								SubScreens.Add (newScreen.SubScreenReference);
								ContentContainer.AddView (newScreen.Layout);
								
								CurrentScreen = newScreen;
								UpdateCurrentNavigationMenu ();
								
								GC.Collect (0);
								
								ScreenTransition = false;
								
							} else if (!ScreenTransitionAnimated) {
								// Unanimated mode disposes the old screen at once instead of
								// keeping it for Back.
								CurrentScreen.Dispose ();
								ContentContainer.AddView (newScreen.Layout);
								
								CurrentScreen = newScreen;
								UpdateCurrentNavigationMenu ();
								
								GC.Collect (0);
								
								ScreenTransition = false;
								
							} else if (transition == "BACK") {
								((RelativeLayout.LayoutParams) newScreen.Layout.LayoutParameters).AddRule (LayoutRules.Below, CurrentScreen.Layout.Id);
								newScreen.Layout.Visibility = ViewStates.Invisible;
								newScreen.Layout.Alpha = 1;
								ContentContainer.AddView (newScreen.Layout);
								
								// The widths used by the animations are read inside this 10 ms
								// timeout, after the layout has been added to the container.
								SetTimeout (10, true, delegate() {
									ToggleCurrentNavigationMenu (false);
									
									AnimationSet animationSetCurrent = new AnimationSet (true);
									animationSetCurrent.FillBefore = animationSetCurrent.FillAfter = true;
									animationSetCurrent.Duration = (long) (CoreGlobals.ScreenTransitionDuration * 1000);
									animationSetCurrent.AddAnimation (new AlphaAnimation (1, 0));
									animationSetCurrent.AddAnimation (new TranslateAnimation (0, CurrentScreen.Layout.MeasuredWidth, 0, 0));
									
									SubScreen disposeScreen = CurrentScreen;
									animationSetCurrent.AnimationEnd += delegate {
										disposeScreen.Dispose ();
									};
									
									CurrentScreen.Layout.StartAnimation (animationSetCurrent);
									
									AnimationSet animationSetNew = new AnimationSet (true);
									animationSetNew.FillBefore = animationSetNew.FillAfter = true;
									animationSetNew.Duration = (long) (CoreGlobals.ScreenTransitionDuration * 1000);
									animationSetNew.AddAnimation (new AlphaAnimation (0, 1));
									animationSetNew.AddAnimation (new TranslateAnimation ((float) System.Math.Ceiling ((double) ContentContainer.MeasuredWidth / 2) * -1, 0, 0, 0));
									
									animationSetNew.AnimationEnd += delegate {
										CurrentScreen = newScreen;
										UpdateCurrentNavigationMenu ();
										
										GC.Collect (0);
										
										ScreenTransition = false;
									};
									
									newScreen.Layout.StartAnimation (animationSetNew);
									newScreen.Layout.Visibility = ViewStates.Visible;
								});
								
							} else {
								// FORWARD: the current screen fades and slides left by half its
								// width, then is set to Gone but not disposed, so Back can reuse
								// it. The new screen enters from the right edge; a 1080 px
								// container gives a start of 1080 and an end for the old screen of
								// -540.
								newScreen.Layout.Visibility = ViewStates.Invisible;
								newScreen.Layout.Alpha = 1;
								ContentContainer.AddView (newScreen.Layout);
								
								SetTimeout (10, true, delegate() {
									ToggleCurrentNavigationMenu (false);
									
									AnimationSet animationSetCurrent = new AnimationSet (true);
									animationSetCurrent.FillBefore = animationSetCurrent.FillAfter = true;
									animationSetCurrent.Duration = (long) (CoreGlobals.ScreenTransitionDuration * 1000);
									animationSetCurrent.AddAnimation (new AlphaAnimation (1, 0));
									animationSetCurrent.AddAnimation (new TranslateAnimation (0, (float) System.Math.Ceiling ((double) CurrentScreen.Layout.MeasuredWidth / 2) * -1, 0, 0));
									
									View animatedView = CurrentScreen.Layout;
									animationSetCurrent.AnimationEnd += delegate {
										animatedView.Visibility = ViewStates.Gone;
									};
									
									CurrentScreen.Layout.StartAnimation (animationSetCurrent);
									
									AnimationSet animationSetNew = new AnimationSet (true);
									animationSetNew.FillBefore = animationSetNew.FillAfter = true;
									animationSetNew.Duration = (long) (CoreGlobals.ScreenTransitionDuration * 1000);
									animationSetNew.AddAnimation (new AlphaAnimation (0, 1));
									animationSetNew.AddAnimation (new TranslateAnimation (ContentContainer.MeasuredWidth, 0, 0, 0));
									
									animationSetNew.AnimationEnd += delegate {
										// CurrentScreen switches only here, so the menu update and
										// the cleared flag both follow the end of the animation.
										CurrentScreen = newScreen;
										UpdateCurrentNavigationMenu ();
										
										GC.Collect (0);
										
										ScreenTransition = false;
									};
									
									newScreen.Layout.StartAnimation (animationSetNew);
									newScreen.Layout.Visibility = ViewStates.Visible;
								});
							}
						
						// FIRST RUN. No animation
						} else {
							ContentContainer.AddView (newScreen.Layout);
							CurrentScreen = newScreen;
							UpdateCurrentNavigationMenu ();
							
							GC.Collect (0);
							
							ScreenTransition = false;
						}
					};

				    // The fragment tag is the screen type, an underscore and the reference id, so
				    // id 3 gives a tag ending in _3. CommitAllowingStateLoss lets the commit
				    // proceed even after the activity state has been saved.
				    FragmentTransaction fragmentTransaction = FragmentManager.BeginTransaction();
					fragmentTransaction.Add (newScreen, newScreen.GetType () + "_" + newScreen.SubScreenReference.Id);
			    	fragmentTransaction.CommitAllowingStateLoss ();
			    	
				} else {
					// Subscreen already loaded. Bug out!
					if (newScreen != null) {
						newScreen.Dispose ();
						newScreen = null;
					}
					GC.Collect (0);
					
					// Cover for the popup
					ScreenTransition = false;
					ToggleCurrentNavigationMenu (false);
				}
			});
			
			// Returns whatever newScreen holds when RunOnMainThread returns, so it is null if the
			// delegate has not run yet or if creation failed.
			return newScreen;
		}
		
		/// <summary>
		/// During a swap the call is stored and replayed when ScreenTransition clears. Popping
		/// removes the top entry and also removes the previous one, then re-adds it only if its
		/// fragment is still alive. For example, [A,B,C] becomes [A,B] reusing B. If B was
		/// disposed, LoadSubScreen pushes a rebuilt B with a new id. With fewer than two entries,
		/// Home loads with a cleared stack.
		/// </summary>
		public void Back () {
			HideKeyboard ();
			
			if (ScreenTransition) {
				// We're in the middle of a transition. Try back again after that completes.
				ScreenTransitionComplete = delegate {
					Back ();
				};
				
				return;
			}
			
			Action back = delegate {
				// Pop history
				if (SubScreens.Count >= 2) {
					// Remove current screen
					SubScreens.RemoveAt (SubScreens.Count - 1);
					
					// Get next screen
					SubScreenReference newScreenReference = SubScreens[SubScreens.Count - 1];
					SubScreens.RemoveAt (SubScreens.Count - 1);
					
					// Load subscreen, but don't push to history.
					if (newScreenReference.Fragment != null) {
						ScreenTransition = true;
						SubScreens.Add(newScreenReference);
						
						// Unanimated mode disposes the current screen and re-adds the previous
						// screen's layout directly.
						if (!ScreenTransitionAnimated) {
							CurrentScreen.Dispose ();
							ContentContainer.AddView (newScreenReference.Fragment.Layout);
							
							CurrentScreen = newScreenReference.Fragment;
							UpdateCurrentNavigationMenu ();
							
							GC.Collect (0);
							
							ScreenTransition = false;
							
						} else {
						
							// Mirrors the BACK case of LoadSubScreen. The current screen slides
							// right by its full width and is disposed; the previous one returns
							// from minus half its width. Visibility is reset because a forward
							// swap left it Gone.
							newScreenReference.Fragment.Layout.Visibility = ViewStates.Invisible;
							newScreenReference.Fragment.Layout.Alpha = 1;
							
							SetTimeout (10, true, delegate() {
								ToggleCurrentNavigationMenu (false);
								
								AnimationSet animationSetCurrent = new AnimationSet (true);
								animationSetCurrent.FillBefore = animationSetCurrent.FillAfter = true;
								animationSetCurrent.Duration = (long) (CoreGlobals.ScreenTransitionDuration * 1000);
								animationSetCurrent.AddAnimation (new AlphaAnimation (1, 0));
								animationSetCurrent.AddAnimation (new TranslateAnimation (0, CurrentScreen.Layout.MeasuredWidth, 0, 0));
								
								SubScreen disposeScreen = CurrentScreen;
								animationSetCurrent.AnimationEnd += delegate {
									disposeScreen.Dispose ();
								};
								
								CurrentScreen.Layout.StartAnimation (animationSetCurrent);
								
								AnimationSet animationSetNew = new AnimationSet (true);
								animationSetNew.FillBefore = animationSetNew.FillAfter = true;
								animationSetNew.Duration = (long) (CoreGlobals.ScreenTransitionDuration * 1000);
								animationSetNew.AddAnimation (new AlphaAnimation (0, 1));
								animationSetNew.AddAnimation (new TranslateAnimation ((float) System.Math.Ceiling((double) newScreenReference.Fragment.Layout.MeasuredWidth / 2) * -1, 0, 0, 0));
								
								animationSetNew.AnimationEnd += delegate {
									CurrentScreen = newScreenReference.Fragment;
									UpdateCurrentNavigationMenu ();
									
									GC.Collect (0);
									
									ScreenTransition = false;
								};
								
								newScreenReference.Fragment.Layout.StartAnimation (animationSetNew);
								newScreenReference.Fragment.Layout.Visibility = ViewStates.Visible;
							});
							
						}
					} else {
						LoadSubScreen (newScreenReference.Screen, newScreenReference.Content, newScreenReference.Options, false, "BACK");
					}
					
				} else {
					LoadSubScreen (CoreGlobals.CoreScreens["Home"].Screen, CoreGlobals.CoreScreens["Home"].Content, CoreGlobals.CoreScreens["Home"].Options, true);
				}
			};
			
			// Pending management changes need the same confirmation as in LoadSubScreen before
			// popping.
			if (CurrentScreen != null && CurrentScreen is ManagementScreen && ((ManagementScreen) CurrentScreen).PendingChanges) {
				string messageConfirm = MobileApp.LanguageManager.Get ("management.pendingChanges");
				Confirm (messageConfirm, null, delegate (bool confirm) {
					if (confirm) {
						back ();
					}
				});
				
			} else {
				back ();
			}			
		}
		
		public bool ExecuteAction (Dictionary<string,object> attributes) {
			return ExecuteAction (attributes, -1);
		}
		/// <summary>
		/// An "action" key takes precedence over "screen", and only LOGOUT is recognized, matched
		/// after ToUpper so "logout" also works. A screen load passes the whole attribute map as
		/// its options. With a menu index, entries between that index and the new top are removed
		/// once the transition should have ended. For example, a duration of 0.3 s gives a wait of
		/// 550 ms.
		/// </summary>
		public bool ExecuteAction (Dictionary<string,object> attributes, int newScreenIndex) {
			bool loaded = false;
			
			if (attributes.ContainsKey ("action")) {
				string action = ((string) attributes["action"]).ToUpper ();
				
				if (action == "LOGOUT") {
					loaded = Logout ();
				}
			
			} else if (attributes.ContainsKey ("screen")) {
				loaded = (LoadSubScreen ((string) attributes["screen"], (string) attributes["content"], attributes) != null);
				if (loaded && newScreenIndex != -1) {
					int duration = (int) (CoreGlobals.ScreenTransitionDuration * 1000) + 250;
					SetTimeout (duration, true, delegate() {
						// The loop runs downward so RemoveAt never shifts entries it has yet to
						// visit. With index 1 and five entries, it removes positions 3 and then 2,
						// leaving [0,1,4].
						for (int i = SubScreens.Count - 2; i > newScreenIndex; --i) {
							SubScreenReference subScreenReference = SubScreens [i];
							
							if (subScreenReference.Fragment != null) {
								try {
									subScreenReference.Fragment.Dispose ();
								} catch (System.Exception e) {}
							}
							if (subScreenReference.NavigationMenu != null) {
								try {
									Layout.RemoveView (subScreenReference.NavigationMenu);
								} catch (System.Exception e) {}
							}
							
							SubScreens.RemoveAt (i);
						}
					});
				}
			}
			
			return loaded;
		}
	
		#region Abstract Method Implementations
		
		/// <summary>
		/// Only a non-empty session key that no longer authenticates triggers a logout. The check
		/// runs on a background thread and the logout is posted back to the main thread with the
		/// expired-session alert.
		/// </summary>
		public override void ValidateSession () {
			RunOnBackgroundThread (delegate {
			    if (MobileApp.SessionKey != null && MobileApp.SessionKey != "" && !MobileApp.AuthenticationManager.Authenticated ()) {
					// Logout
					RunOnMainThread (delegate {
	                    Logout (true);
	                });
			    }
			});
		}
		
		/// <summary>
		/// The callback runs on the background thread, before the logout is posted, and receives
		/// false when the session failed and true otherwise.
		/// </summary>
		public override void ValidateSession (Action<bool> callback) {
			RunOnBackgroundThread (delegate {
			    if (MobileApp.SessionKey != null && MobileApp.SessionKey != "" && !MobileApp.AuthenticationManager.Authenticated ()) {
					if (callback != null) {
						callback(false);
					}
					
					// Logout
					RunOnMainThread (delegate {
	                    Logout (true);
	                });
                } else {
					if (callback != null) {
						callback(true);
					}
				}
			});
		}
		/// <summary>
		/// Always fetched uncached. A failed request is ignored and the previous counts stay in
		/// place.
		/// </summary>
		public void RefreshNavigationCounts () {
			RunOnBackgroundThread (delegate {
				MobileApp.RequestManager.GetJSON (MobileApp.UrlManager.Get ("navigationCounts"), delegate (bool success, JObject json, string message) {
					RunOnMainThread (delegate {
		                if (success) {
		                    NavigationCountsLoaded (json);
						}
					});
				}, CachingMode.None);
            });
        }
        
        /// <summary>
        /// Counts reach only stacked screens whose fragment is alive; screens disposed under low
        /// memory miss this update.
        /// </summary>
        public override void NavigationCountsLoaded(JObject counts) {
			NavigationCounts = counts;
			foreach (SubScreenReference subScreenReference in SubScreens) {
				if (subScreenReference.Fragment != null) {
					subScreenReference.Fragment.NavigationCountsLoaded (counts);
				}
			}
        }
        
        #endregion
	}
}
