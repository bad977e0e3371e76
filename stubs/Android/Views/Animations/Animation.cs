// Stand-in for Mono.Android: Android.Views.Animations (Animation, AlphaAnimation, TranslateAnimation, AnimationSet); they run on the looper for their duration and apply their end state.
using System;
using System.Collections.Generic;

namespace Android.Views.Animations
{
	public abstract partial class Animation : Java.Lang.Object
	{
		long duration;

		protected Animation()
		{
			FillBefore = true;
		}

		public virtual long Duration
		{
			get { return duration; }
			set
			{
				if (value < 0)
					throw new ArgumentException("Animation duration cannot be negative");
				duration = value;
			}
		}

		public bool FillBefore { get; set; }
		public bool FillAfter { get; set; }


		public event EventHandler<AnimationStartEventArgs> AnimationStart;
		public event EventHandler<AnimationEndEventArgs> AnimationEnd;

		internal virtual long TotalDuration
		{
			get { return Duration; }
		}

		/// <summary>
		/// AnimationStart fires at once when the animation is started, not on the first drawn frame
		/// as on Android.
		/// </summary>
		internal void Start(View view)
		{
			EventHandler<AnimationStartEventArgs> h = AnimationStart;
			if (h != null)
				h(this, new AnimationStartEventArgs(this));
		}

		internal void Finish(View view)
		{
			if (FillAfter)
				ApplyEnd(view);
			EventHandler<AnimationEndEventArgs> h = AnimationEnd;
			if (h != null)
				h(this, new AnimationEndEventArgs(this));
		}

		// The transformation held after the end (FillAfter): recorded on the view, separate from its own properties, as on Android.
		internal virtual void ApplyEnd(View view)
		{
		}

		public partial class AnimationStartEventArgs : EventArgs
		{
			public AnimationStartEventArgs(Animation animation)
			{
				Animation = animation;
			}

			public Animation Animation { get; private set; }
		}

		public partial class AnimationEndEventArgs : EventArgs
		{
			public AnimationEndEventArgs(Animation animation)
			{
				Animation = animation;
			}

			public Animation Animation { get; private set; }
		}
	}

	public partial class AlphaAnimation : Animation
	{
		public AlphaAnimation(float fromAlpha, float toAlpha)
		{
			FromAlpha = fromAlpha;
			ToAlpha = toAlpha;
		}

		internal float FromAlpha { get; private set; }
		internal float ToAlpha { get; private set; }

		/// <summary>
		/// No intermediate frames are produced: only the end alpha is recorded, and only when
		/// FillAfter is set.
		/// </summary>
		internal override void ApplyEnd(View view)
		{
			view.AnimationAlpha = ToAlpha;
		}
	}

	public partial class TranslateAnimation : Animation
	{
		public TranslateAnimation(float fromXDelta, float toXDelta, float fromYDelta, float toYDelta)
		{
			FromXDelta = fromXDelta;
			ToXDelta = toXDelta;
			FromYDelta = fromYDelta;
			ToYDelta = toYDelta;
		}

		internal float FromXDelta { get; private set; }
		internal float ToXDelta { get; private set; }
		internal float FromYDelta { get; private set; }
		internal float ToYDelta { get; private set; }

		internal override void ApplyEnd(View view)
		{
			view.AnimationTranslationX = ToXDelta;
			view.AnimationTranslationY = ToYDelta;
		}
	}

	public partial class AnimationSet : Animation
	{
		readonly List<Animation> animations = new List<Animation>();
		bool durationSet;

		/// <summary>
		/// shareInterpolator is ignored, since this stub has no interpolators at all.
		/// </summary>
		public AnimationSet(bool shareInterpolator)
		{
		}

		public void AddAnimation(Animation a)
		{
			animations.Add(a);
		}

		// A duration set on the set applies to every child, as Android does.
		public override long Duration
		{
			get
			{
				if (durationSet)
					return base.Duration;
				long longest = 0;
				foreach (Animation a in animations)
					longest = Math.Max(longest, a.TotalDuration);
				return longest;
			}
			set
			{
				base.Duration = value;
				durationSet = true;
				foreach (Animation a in animations)
					a.Duration = value;
			}
		}

		internal override long TotalDuration
		{
			get
			{
				long longest = 0;
				foreach (Animation a in animations)
					longest = Math.Max(longest, durationSet ? base.Duration : a.TotalDuration);
				return Math.Max(longest, durationSet ? base.Duration : 0);
			}
		}

		internal override void ApplyEnd(View view)
		{
			foreach (Animation a in animations)
				a.ApplyEnd(view);
		}
	}
}
