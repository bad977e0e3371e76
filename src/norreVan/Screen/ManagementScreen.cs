/*
 * Sets up a navigation screen for management. The constructor fills in a localized title and
 * starts with no callback. It supplies a default glyph icon only when the caller's options lack
 * one. PendingChanges reports false here, and subclasses can override it.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Widget;

using quanerel.Core;

using quanerel.norreVan.Utilities;

using Newtonsoft.Json;

namespace quanerel.norreVan.Screen
{
    /// <summary>
    /// A basic management screen that follows the Navigation layout.
    /// </summary>
    public class ManagementScreen : NavigationScreen
    {
        public Action<Dictionary<string, dynamic>> Callback { get; set; }

        protected bool IncludeButtonBar;

        #region Constructor

        /// <summary>
        /// The shorter constructors pass null through to the base for whatever content or options
        /// they leave out.
        /// </summary>
        public ManagementScreen() : this (null, null) { }

        public ManagementScreen(string content) : this (content, null) { }

        public ManagementScreen(string content, Dictionary<string, dynamic> options) : base(content, options)
        {
            Text["title"] = MobileApp.LanguageManager.Get("management.title");

            // A caller-supplied glyphIcon is kept; only a missing key gets the default from the
            // shared screen icon table.
            if (!Options.ContainsKey("glyphIcon"))
            {
                Options.Add("glyphIcon", CoreGlobals.ScreenIcons["ManagementScreen"]);
            }

            Callback = null;
        }

        #endregion

        #region Properties

        public virtual bool PendingChanges { get { return false; } }

        #endregion
    }
}
