/*
 * Implements a left-side slide-out menu over a dimming overlay, opened and closed by dragging from
 * the left edge or by calling Toggle. Render runs once: it builds the overlay and a scrollable
 * container holding a vertical ListMenu, parks the container one menu width off-screen and hides
 * the view. OnTouchEvent moves the container and overlay with the finger, and on release decides
 * whether the state flips before handing off to Toggle, which animates to the resting position.
 * Showing, Toggling and MenuX are shared by both paths, and Toggling blocks further toggles until
 * the running slide ends.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;

using quanerel.Core;
using quanerel.Core.Utilities;
using quanerel.norreVan.Utilities;

using Newtonsoft.Json.Linq;
using Android.Graphics;

namespace quanerel.norreVan.Widget
{
    public class FlyOutMenu : RelativeLayout
    {
        /// <summary>
        /// Reselectable and Styles are copied into ContentMenu during the first Render, so later
        /// changes do not reach it.
        /// </summary>
        public bool Reselectable = true;

        public string Styles;

        protected ScrollView MenuContainer;
        public ListMenu ContentMenu;

        protected View Transparency;

        // The transparency should vary from fully transparent to whatever our ending
        // transparency is.
        //
        protected float TransparencyAlpha = 0.5f;

        // Not a good idea to cover entire screen, since that will result in dismissal of
        // the menu when the user swipes in the other direction; which will feel
        // awkward.
        //
        private float MaximumEdgeDistance = LayoutHelper.GetDP(40);

        protected bool Initialized;

        public bool Showing;
        /// <summary>
        /// Toggling is true from the start of an animated toggle until its slide ends; Toggle
        /// ignores calls meanwhile.
        /// </summary>
        public bool Toggling;

        /// <summary>
        /// MenuX is the container's resting translation, 0 when open and -MenuWidth when closed;
        /// drags are measured from it.
        /// </summary>
        private float MenuWidth;
        private float MenuX;

        /// <summary>
        /// PanStartX is where the tracked gesture went down, PanEndX where it was released.
        /// </summary>
        private float PanStartX;
        private float PanEndX;

        public FlyOutMenu(Activity activity, JArray menuItems) : base(activity)
        {
            ContentMenu = new ListMenu(activity, menuItems);
            ContentMenu.ItemLayout = ListMenuLayout.Vertical;
        }


        public virtual void Render(ViewGroup parent)
        {
            if (!Initialized)
            {
                LayoutParameters = new RelativeLayout.LayoutParams(
                    ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent
                );

                SetBackgroundColor(Android.Graphics.Color.Transparent);
                Transparency = new View(Context);
                MobileApp.StyleManager.ApplyStyles(Transparency, "FlyOutMenuTransparency", this);
                // The styled alpha is kept as the open-state target, then the overlay starts fully
                // clear.
                TransparencyAlpha = Transparency.Alpha;
                Transparency.Alpha = 0;
                Transparency.LayoutParameters = new RelativeLayout.LayoutParams(
                    ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent
                );
                AddView(Transparency);

                MenuContainer = new ScrollView(Context);
                // The styled width sets both the slide distance and the half-width threshold used
                // on release.
                MenuWidth = (int) MobileApp.StyleManager.ApplyStyles(MenuContainer, "FlyOutMenuContainer", this)["Width"];
                MenuContainer.TranslationX = MenuX = -1 * MenuWidth;
                MenuContainer.OverScrollMode = OverScrollMode.Never;
                AddView(MenuContainer);

                ContentMenu.Styles = Styles;
                ContentMenu.Reselectable = Reselectable;
                ContentMenu.Render(MenuContainer);
                MenuContainer.AddView(ContentMenu);

                Visibility = ViewStates.Gone;
                Initialized = true;
            }
        }


        public override bool OnTouchEvent(MotionEvent motion)
        {
            if (motion.Action == MotionEventActions.Down)
            {
                // A gesture is only tracked when it starts within the edge strip or while the menu
                // is open; PanStartX of -1 marks an ignored gesture until the next Down.
                if (Showing || motion.GetX() <= MaximumEdgeDistance)
                {
                    PanStartX = motion.GetX();
                }
                else
                {
                    PanStartX = -1;
                }
            }
            else if (PanStartX != -1)
            {
                // The first move of a tracked drag makes the view visible so the menu can follow
                // the finger.
                if (Visibility == ViewStates.Gone)
                {
                    Visibility = ViewStates.Visible;
                }

                if (motion.Action == MotionEventActions.Cancel || motion.Action == MotionEventActions.Up)
                {
                    PanEndX = motion.GetX();

                    // The state flips only when the drag covers at least half the menu width in
                    // the opening or closing direction; with a 300 px menu, opening from x=10
                    // needs a release at x>=160.
                    if ((!Showing && PanEndX - PanStartX >= MenuWidth / 2) || (Showing && PanStartX - PanEndX >= MenuWidth / 2))
                    {
                        MenuX = Showing ? -1 * MenuWidth : 0;
                        Showing = !Showing;
                    }

                    // Showing already holds the target here, so Toggle acts only through force,
                    // which is true whenever the container sits away from MenuX; otherwise Toggle
                    // just matches visibility to Showing.
                    Toggle(Showing, MenuContainer.TranslationX != MenuX);
                }
                else
                {
                    // The container follows the finger from its resting spot, clamped between
                    // -MenuWidth (closed) and 0 (open).
                    MenuContainer.TranslationX = Math.Max(-MenuWidth, Math.Min(MenuX + motion.GetX() - PanStartX, 0));
                    MenuContainer.Invalidate();

                    if (Showing)
                    {
                        // While open, dragging left fades the overlay with distance, e.g. 150 px
                        // on a 300 px menu gives half of TransparencyAlpha; rightward drags are
                        // capped at full by Math.Min.
                        Transparency.Alpha = TransparencyAlpha * Math.Min(1 - (PanStartX - motion.GetX()) / MenuWidth, 1);
                    }
                    else
                    {
                        // While closed, the alpha grows with rightward distance and reaches
                        // TransparencyAlpha after a full menu width.
                        Transparency.Alpha = TransparencyAlpha * Math.Min((motion.GetX() - PanStartX) / MenuWidth, 1);
                    }
                }
            }

            return true;
        }


        public virtual void Toggle()
        {
            Toggle(!Showing);
        }


        public virtual void Toggle(bool showMenu)
        {
            Toggle(showMenu, false);
        }


        /// <summary>
        /// Animates to showMenu when it differs from Showing or force is set; otherwise it only
        /// matches visibility to Showing.
        /// </summary>
        public virtual void Toggle(bool showMenu, bool force)
        {
            if (!Toggling)
            {
                if (Showing != showMenu || force)
                {
                    Showing = showMenu;
                    Toggling = true;

                    if (Showing)
                    {
                        AlphaAnimation alphaAnimation = new AlphaAnimation(Transparency.Alpha, TransparencyAlpha);
                        alphaAnimation.Duration = (int)(CoreGlobals.FlyOutMenuToggleDuration * 1000);
                        alphaAnimation.FillBefore = alphaAnimation.FillAfter = true;
                        // The view alpha is set to 1 while invisible so the AlphaAnimation, which
                        // combines with the view alpha, alone fades from the current level to
                        // TransparencyAlpha.
                        Transparency.Visibility = ViewStates.Invisible;
                        Transparency.Alpha = 1;
                        Transparency.StartAnimation(alphaAnimation);
                        Transparency.Visibility = ViewStates.Visible;

                        MenuX = 0;
                        TranslateAnimation translateAnimation = new TranslateAnimation(MenuContainer.TranslationX, 0, 0, 0);
                        translateAnimation.Duration = (int)(CoreGlobals.FlyOutMenuToggleDuration * 1000);
                        translateAnimation.FillBefore = translateAnimation.FillAfter = true;
                        translateAnimation.AnimationEnd += delegate
                        {
                            GC.Collect(0);
                            Toggling = false;
                        };

                        // The real translation jumps to 0 first, and the animation starts at the
                        // old offset relative to it, so the menu slides in from where the drag
                        // left it.
                        MenuContainer.TranslationX = MenuX;
                        MenuContainer.StartAnimation(translateAnimation);
                    }
                    else
                    {
                        // Fades from the current alpha but caps it at TransparencyAlpha, because
                        // the open path leaves the view alpha at 1.
                        AlphaAnimation alphaAnimation = new AlphaAnimation(Transparency.Alpha > TransparencyAlpha ? TransparencyAlpha : Transparency.Alpha, 0);
                        alphaAnimation.Duration = (int)(CoreGlobals.FlyOutMenuToggleDuration * 1000);
                        alphaAnimation.FillBefore = alphaAnimation.FillAfter = true;
                        alphaAnimation.AnimationEnd += (sender, e) =>
                        {
                            Transparency.Alpha = 0;
                        };

                        Transparency.StartAnimation(alphaAnimation);

                        MenuX = -MenuWidth;
                        // Here the real translation stays put and the animation covers the
                        // remaining distance; from 0 with a 300 px menu it moves by -300, and the
                        // end handler then commits MenuX.
                        TranslateAnimation translateAnimation = new TranslateAnimation(0, MenuX - MenuContainer.TranslationX, 0, 0);
                        translateAnimation.Duration = (int)(CoreGlobals.FlyOutMenuToggleDuration * 1000);
                        translateAnimation.FillBefore = translateAnimation.FillAfter = true;
                        translateAnimation.AnimationEnd += delegate
                        {
                            // The filled end offset is cleared, or it would stay on top of the
                            // real translation and push the next drag a menu width further out.
                            MenuContainer.ClearAnimation();
                            MenuContainer.TranslationX = MenuX;
                            // Hidden only after the slide ends so the closing motion stays
                            // visible.
                            Visibility = ViewStates.Gone;
                            GC.Collect(0);
                            Toggling = false;
                        };

                        MenuContainer.StartAnimation(translateAnimation);
                    }

                    // Made visible for either animation.
                    Visibility = ViewStates.Visible;
                }
                else
                {
                    Visibility = Showing ? ViewStates.Visible : ViewStates.Gone;
                }
            }
        }
    }
}
