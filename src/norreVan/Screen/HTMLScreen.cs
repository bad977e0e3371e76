/*
 * Shows HTML content in a WebView inside a SubScreen and turns navigation from that page into app
 * actions. The constructor reads an optional caching mode from the options. OnCreate starts
 * loading and then renders. RenderContent runs on the main thread: while the response is missing
 * it shows the loading state; otherwise it builds the WebView once, swaps it in for
 * ContentScroller, and loads the response HTML into it. The nested client decides the fate of each
 * clicked URL. Same-site web links load in place. Other web links open externally. Asset paths
 * starting with "rest" go back through LoadContent. Colon-prefixed commands open native dialogs,
 * and their results are sent to a JavaScript callback named in the command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Newtonsoft.Json.Linq;

using quanerel.norreVan.Widget;
using quanerel.Core;
using static quanerel.Core.MobileApp;
using quanerel.Core.Utilities;

namespace quanerel.norreVan.Screen
{
    /// <summary>
    /// A specialized screen that will allow the rendering of HTML content.
    /// </summary>
    public class HTMLScreen : SubScreen
    {
        /// <summary>
        /// Created on the first render that has a response and reused afterwards; it stays null
        /// until then, which RetryLoadingContent and the callbacks rely on.
        /// </summary>
        private WebView HTMLContainer;
        /// <summary>
        /// A specialized screen that will allow the rendering of HTML content.
        /// </summary>
        public HTMLScreen() : this(null, null) { }

        /// <summary>
        /// A specialized screen that will allow the rendering of HTML content.
        /// </summary>
        public HTMLScreen(string content) : this (content, null) { }

        /// <summary>
        /// The base URL used when loading the HTML content.
        /// </summary>
        protected string BaseUrl = "file:///android_asset/";

        /// <summary>
        /// A specialized screen that will allow the rendering of HTML content.
        /// </summary>
        /// <param name="content">The content URL to be loaded onto the screen.</param>
        /// <param name="options">Options that can be used to modify default behavior or pass in additional information onto the Screen.</param>
        public HTMLScreen(string content, Dictionary<string,object> options) : base(content, options) 
        {
            // Set the content caching mode
            if (Options.ContainsKey("cachingMode"))
            {
                // The option may hold the enum itself or its name as a string. The string is
                // matched case-insensitively through ToUpper, so "persist" gives Persist. An
                // unknown string or any other type leaves ContentCachingMode at its default.
                if (Options["cachingMode"] is CachingMode)
                {
                    ContentCachingMode = (CachingMode)Options["cachingMode"];
                }
                else if (Options["cachingMode"] is string)
                {
                    string cachingModeString = ((string)Options["cachingMode"]).ToUpper();

                    if (cachingModeString == "PERSIST")
                    {
                        ContentCachingMode = CachingMode.Persist;
                    }
                    else if (cachingModeString == "NORMAL")
                    {
                        ContentCachingMode = CachingMode.Normal;
                    }
                    else if (cachingModeString == "NONE")
                    {
                        ContentCachingMode = CachingMode.None;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the screen UI onto the screen when Parent.LoadScreen() is called.
        /// </summary>
        public override void OnCreate(Bundle bundle)
        {
            // Prepare the initial screen layout
            base.OnCreate(bundle);

            // Rendering straight after starting the load means a response that is not ready yet
            // only produces the loading state instead of content.
            LoadContent();
            RenderContent();
        }

        /// <summary>
        /// Renders the response content to the UI.
        /// </summary>
        /// <returns>If the content was able to be rendered.</returns>
        protected override bool RenderContent()
        {
            // The flag is set inside the main-thread callback, so the value returned is true only
            // if that callback has already run and found a response by the time RunOnMainThread
            // returns.
            bool rendered = false;

            // Render the content
            RunOnMainThread(() =>
            {
                // Cancel if the loading has not completed
                if (ContentResponse == null)
                {
                    // A null response means loading is not finished; the screen keeps its loading
                    // state and nothing else changes.
                    ShowScreenLoading();
                    return;
                }

                // Stop the loading animation
                HideScreenLoading();

                // Init the HTML container
                var content = ((string)ContentResponse).Replace("{baseUrl}", UrlManager.BaseUrl);
                // The content above has every "{baseUrl}" token replaced with UrlManager.BaseUrl
                // before it is loaded, so pages can build absolute site links that
                // ShouldOverrideUrlLoading later recognises as same-site.
                if (HTMLContainer == null)
                {
                    // JavaScript is enabled because dialog results are delivered by loading
                    // "javascript:" URLs that call functions on the page.
                    HTMLContainer = new WebView(Activity) { OverScrollMode = OverScrollMode.Never };
                    HTMLContainer.Settings.JavaScriptEnabled = true;
                    HTMLContainer.SetWebViewClient(new HTMLScreenClient(this));
                    HTMLContainer.SetBackgroundColor(Android.Graphics.Color.Transparent);

                    // Adjust the params
                    HTMLContainer.LayoutParameters = ContentScroller.LayoutParameters;
                    // The WebView takes over the scroller's layout parameters and replaces it in
                    // the layout, so this swap happens only once per screen.
                    Layout.AddView(HTMLContainer);                    
                    Layout.RemoveView(ContentScroller);

                }

                // Load the new content
                try
                {
                    // Relative links resolve against BaseUrl (the app asset folder by default), so
                    // clicks on them reach ShouldOverrideUrlLoading with that prefix. Any
                    // exception from loading is ignored, and the render is still counted as done.
                    HTMLContainer.LoadDataWithBaseURL(BaseUrl, content, "text/html", "UTF-8", "");
                    // Made visible again because RetryLoadingContent hides the view before a new
                    // load.
                    HTMLContainer.Visibility = ViewStates.Visible;
                }
                catch (Exception) { }

                // Requests a collection of generation 0 only, the youngest objects.
                GC.Collect(0);
                rendered = true;
            });

            return rendered;
        }

        /// <summary>
        /// Hides the current page so stale HTML is not shown while the base class retries the load;
        /// nothing is hidden if no WebView has been created yet.
        /// </summary>
        protected override void RetryLoadingContent()
        {
            // Hide the HTML
            if (HTMLContainer != null)
            {
                HTMLContainer.Visibility = ViewStates.Invisible;
            }

            base.RetryLoadingContent();
        }

        /// <summary>
        /// Holds the owning screen so navigation decisions can show or hide its loading state,
        /// start activities, open dialogs and reach its WebView.
        /// </summary>
        private class HTMLScreenClient : WebViewClient
        {
            private HTMLScreen Screen;

            public HTMLScreenClient(HTMLScreen htmlScreen)
            {
                Screen = htmlScreen;
            }

            /// <summary>
            /// Clears the loading state that ShouldOverrideUrlLoading showed for same-site links
            /// once the new page has finished.
            /// </summary>
            public override void OnPageFinished(WebView view, string url)
            {
                base.OnPageFinished(view, url);
                Screen.HideScreenLoading();
            }

            /// <summary>
            /// Returning true stops the WebView from loading the URL; returning false lets it
            /// navigate normally.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(WebView view, string url)
            {
                // The default is to block navigation; only the branches below that set false let
                // the WebView load the URL.
                bool ret = true;

                // Launch browser for any href links
                if (url.ToUpper().StartsWith("HTTP"))
                {
                    // Its a primary website url, check a base match
                    if (url.ToUpper().Contains(UrlManager.BaseUrl.ToUpper()))
                    {
                        // While content is already loading, the click is ignored because ret stays
                        // true. Otherwise the loading state is shown and the WebView navigates.
                        if (!Screen.LoadingContent)
                        {
                            Screen.ShowScreenLoading();
                            ret = false;
                        }
                    }

                    // Its not a primary website url, launch in separate browser
                    else
                    {
                        // Any http or https URL that does not contain the site base URL goes to an
                        // ACTION_VIEW intent, normally handled by an external browser. The WebView
                        // itself stays on the current page.
                        Screen.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
                    }
                }

                // Load the next screen in the same context
                else if (url.Contains(Screen.BaseUrl))
                {
                    url = url.Substring(Screen.BaseUrl.Length);

                    // Asset paths beginning with "rest" are fetched through LoadContent as new
                    // screen content. Other asset paths, such as images or local pages, load
                    // normally in the WebView.
                    if (url.StartsWith("rest"))
                    {
                        if (!Screen.LoadingContent)
                        {
                            Screen.ShowScreenLoading();

                            // Uses the path overload of LoadContent. The click is ignored while a
                            // previous load is still running.
                            Screen.LoadContent(url);
                        }
                    }
                    else
                    {
                        ret = false;
                    }
                }

                // Handle alert/confirm/prompt/select/action/datepicker
                else
                {
                    // The URL is upper-cased only to match the command prefix; the payload is
                    // taken from the original url so its case is kept.
                    string cmd = url.ToUpper();

                    if (cmd.StartsWith("ALERT:") || cmd.StartsWith("CONFIRM:") || cmd.StartsWith("PROMPT:")
                        || cmd.StartsWith("SELECT:") || cmd.StartsWith("ACTION:") || cmd.StartsWith("DATEPICKER:"))
                    {
                        // The type is the text before the first colon, and the payload after it is
                        // URL-decoded. For example "alert:Hello%20there" gives type "ALERT" and
                        // content "Hello there".
                        var type = cmd.Substring(0, cmd.IndexOf(":"));
                        var content = WebUtility.UrlDecode(url.Substring(url.IndexOf(":") + 1));

                        JObject contentJson = null;

                        try {
                            // A payload that is not valid JSON leaves contentJson null instead of
                            // throwing.
                            contentJson = JObject.Parse(content);
                        } catch (Exception) { }

                        // Text only alert call, pass string through at message
                        if (contentJson == null && type == "ALERT")
                        {
                            // A plain-text alert shows the decoded text as its message, with no
                            // title and no callback.
                            Screen.Alert(content, null, null);
                        }

                        // Parse JSON args
                        else if (contentJson != null)
                        {
                            // JSON payloads may carry "message", "title", "value" and "callback".
                            // An empty title or value is passed on as null. A non-JSON payload for
                            // any type other than ALERT does nothing, but the URL is still
                            // consumed.
                            switch (type)
                            {
                                case "ALERT":
                                    // The callback name is called with no arguments, for example
                                    // callback "done" runs "javascript:done();".
                                    Screen.Alert((string)contentJson["message"], (contentJson["title"] != null && (string)contentJson["title"] != "" ? (string)contentJson["title"] : null), () =>
                                    {
                                        if (contentJson["callback"] != null && (string)contentJson["callback"] != "")
                                        {
                                            Screen.HTMLContainer.LoadUrl("javascript:" + (string)contentJson["callback"] + "();");
                                        }
                                    });
                                    break;
                                case "CONFIRM":
                                    Screen.Confirm((string)contentJson["message"], (contentJson["title"] != null && (string)contentJson["title"] != "" ? (string)contentJson["title"] : null), (confirm) =>
                                    {
                                        if (contentJson["callback"] != null && (string)contentJson["callback"] != "")
                                        {
                                            // The boolean is lower-cased so JavaScript receives
                                            // the literal true or false, for example
                                            // "onOk(true);".
                                            Screen.HTMLContainer.LoadUrl("javascript:" + (string)contentJson["callback"] + "(" + confirm.ToString().ToLower() + ");");
                                        }
                                    });
                                    break;
                                case "PROMPT":
                                    // The entered value is placed in a single-quoted JavaScript
                                    // string. Backslashes are escaped first so the later escapes
                                    // are not doubled, then quotes, CR and LF, so "it's" arrives
                                    // as 'it\'s'.
                                    Screen.Prompt(PromptDialog.PromptDialogFieldType.Small, (string)contentJson["message"], (contentJson["title"] != null && (string)contentJson["title"] != "" ? (string)contentJson["title"] : null), (contentJson["value"] != null && (string)contentJson["value"] != "" ? (string)contentJson["value"] : null), (confirm, value) =>
                                    {
                                        if (contentJson["callback"] != null && (string)contentJson["callback"] != "")
                                        {
                                            Screen.HTMLContainer.LoadUrl("javascript:" + (string)contentJson["callback"] + "(" + confirm.ToString().ToLower() + ",'" + value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n") + "');");
                                        }
                                    });
                                    break;
                                case "SELECT":
                                    // The "options" array is passed to the select dialog. The
                                    // callback gets the confirm flag, the chosen value and its
                                    // name, both escaped for backslashes and single quotes only.
                                    Screen.Select((JArray)contentJson["options"], (contentJson["title"] != null && (string)contentJson["title"] != "" ? (string)contentJson["title"] : null), (contentJson["value"] != null && (string)contentJson["value"] != "" ? (string)contentJson["value"] : null), (confirm, value, name) =>
                                    {
                                        if (contentJson["callback"] != null && (string)contentJson["callback"] != "")
                                        {
                                            Screen.HTMLContainer.LoadUrl("javascript:" + (string)contentJson["callback"] + "(" + confirm.ToString().ToLower() + ",'" + value.Replace("\\", "\\\\").Replace("'", "\\'") + "','" + name.Replace("\\", "\\\\").Replace("'", "\\'") + "');");
                                        }
                                    });
                                    break;
                                case "ACTION":
                                    // Same as SELECT, except the choices come from the "actions"
                                    // array and no current value is passed.
                                    Screen.Action((JArray)contentJson["actions"], (contentJson["title"] != null && (string)contentJson["title"] != "" ? (string)contentJson["title"] : null), (confirm, value, name) =>
                                    {
                                        if (contentJson["callback"] != null && (string)contentJson["callback"] != "")
                                        {
                                            Screen.HTMLContainer.LoadUrl("javascript:" + (string)contentJson["callback"] + "(" + confirm.ToString().ToLower() + ",'" + value.Replace("\\", "\\\\").Replace("'", "\\'") + "','" + name.Replace("\\", "\\\\").Replace("'", "\\'") + "');");
                                        }
                                    });
                                    break;
                                case "DATEPICKER":
                                    // Each of currentDate, minimumDate, maximumDate, dateFormat
                                    // and title is passed as null when it is missing or empty; the
                                    // callback receives the confirm flag and the picked value as a
                                    // quoted string.
                                    Screen.DatePicker( (contentJson["currentDate"] != null && (string)contentJson["currentDate"] != "" ? (string)contentJson["currentDate"] : null), (contentJson["minimumDate"] != null && (string)contentJson["minimumDate"] != "" ? (string)contentJson["minimumDate"] : null), (contentJson["maximumDate"] != null && (string)contentJson["maximumDate"] != "" ? (string)contentJson["maximumDate"] : null), (contentJson["dateFormat"] != null && (string)contentJson["dateFormat"] != "" ? (string)contentJson["dateFormat"] : null), (contentJson["title"] != null && (string)contentJson["title"] != "" ? (string)contentJson["title"] : null), (confirm, value) =>
                                    {
                                        if (contentJson["callback"] != null && (string)contentJson["callback"] != "")
                                        {
                                            Screen.HTMLContainer.LoadUrl("javascript:" + (string)contentJson["callback"] + "(" + confirm.ToString().ToLower() + ",'" + value.Replace("\\", "\\\\").Replace("'", "\\'") + "');");
                                        }
                                    });
                                    break;
                            }
                        }
                    }

                    // Do not capture this link
                    else
                    {
                        // A URL that is not web, not under the asset base and not a known command
                        // is left to the WebView to handle.
                        ret = false;
                    }
                }

                return ret;
            }
        }
    }
}
