// Stand-in for Android's android.animation package and LinearInterpolator (Xamarin.Android binding): animators run on the UI loop, set their end value and raise their events after their delay and duration.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;

namespace Android.Animation
{
	public interface ITimeInterpolator
	{
		float GetInterpolation(float input);
	}

	public enum ValueAnimatorRepeatMode
	{
		Restart = 1,
		Reverse = 2
	}

	public abstract class Animator : Java.Lang.Object
	{
		private int m_run;

		public event EventHandler AnimationStart;

		public event EventHandler AnimationEnd;

		public event EventHandler AnimationCancel;

		public event EventHandler AnimationRepeat;

		public long StartDelay { get; set; }

		public virtual long Duration { get; protected set; } = 300;

		public bool IsStarted { get; private set; }

		public bool IsRunning { get; private set; }

		internal virtual bool Endless => false;

		public virtual Animator SetDuration(long duration)
		{
			Duration = duration;
			return this;
		}

		/// <summary>
		/// The interpolator is ignored here, while Android uses it to shape the animation's
		/// progress.
		/// </summary>
		public virtual void SetInterpolator(ITimeInterpolator value)
		{
		}

		/// <summary>Starts on the UI loop: AnimationStart after the start delay, then the end value and AnimationEnd after the duration.</summary>
		public virtual void Start()
		{
			if (IsStarted)
				Cancel();
			IsStarted = true;
			int run = ++m_run;
			Handler h = new Handler(Looper.MainLooper);
			h.PostDelayed(() =>
			{
				if (run != m_run)
					return;
				IsRunning = true;
				AnimationStart?.Invoke(this, EventArgs.Empty);
				OnBegin();
				if (!Endless)
					h.PostDelayed(() =>
					{
						if (run == m_run)
							Finish();
					}, Duration);
			}, StartDelay);
		}

		internal virtual void OnBegin()
		{
		}

		internal virtual void OnFinish()
		{
		}

		private void Finish()
		{
			OnFinish();
			IsStarted = IsRunning = false;
			AnimationEnd?.Invoke(this, EventArgs.Empty);
		}

		public virtual void Cancel()
		{
			if (!IsStarted)
				return;
			m_run++;
			AnimationCancel?.Invoke(this, EventArgs.Empty);
			IsStarted = IsRunning = false;
			AnimationEnd?.Invoke(this, EventArgs.Empty);
		}

		public virtual void End()
		{
			if (!IsStarted)
				return;
			m_run++;
			Finish();
		}
	}

	public class ValueAnimator : Animator
	{
		public const int Infinite = -1;

		public int RepeatCount { get; set; }

		public ValueAnimatorRepeatMode RepeatMode { get; set; } = ValueAnimatorRepeatMode.Restart;

		/// <summary>
		/// A finite RepeatCount is ignored and the animation runs once, an infinite one never ends,
		/// and AnimationRepeat is never raised; Android repeats the animation and raises the event
		/// on each cycle.
		/// </summary>
		internal override bool Endless => RepeatCount == Infinite;

		public new ValueAnimator SetDuration(long duration)
		{
			base.SetDuration(duration);
			return this;
		}
	}

	/// <summary>Animates a view property by name ("alpha", "rotation", "translationX", "scaleX"...).</summary>
	public sealed class ObjectAnimator : ValueAnimator
	{
		private object m_target;
		private string m_property;
		private float[] m_values;

		public static ObjectAnimator OfFloat(Java.Lang.Object target, string propertyName, params float[] values)
		{
			return new ObjectAnimator { m_target = target, m_property = propertyName, m_values = values };
		}

		public new ObjectAnimator SetDuration(long duration)
		{
			base.SetDuration(duration);
			return this;
		}

		private void Set(float value)
		{
			var property = m_target.GetType().GetProperty(char.ToUpperInvariant(m_property[0]) + m_property.Substring(1));
			if (property != null && property.CanWrite && property.PropertyType == typeof(float))
				property.SetValue(m_target, value);
		}

		/// <summary>
		/// The property is set to the first value here and to the last value at the end, with no
		/// frames in between, unlike Android.
		/// </summary>
		internal override void OnBegin()
		{
			if (m_values.Length > 1)
				Set(m_values[0]);
		}

		internal override void OnFinish()
		{
			Set(m_values[m_values.Length - 1]);
		}
	}

	public sealed class AnimatorSet : Animator
	{
		private readonly List<Animator> m_items = new List<Animator>();

		public void PlayTogether(params Animator[] items)
		{
			m_items.Clear();
			m_items.AddRange(items);
		}

		public void PlayTogether(ICollection<Animator> items)
		{
			PlayTogether(items.ToArray());
		}

		/// <summary>The longest child's delay and duration.</summary>
		public override long Duration => m_items.Count == 0 ? 0 : m_items.Max(a => a.StartDelay + a.Duration);

		public override void Start()
		{
			foreach (Animator a in m_items)
				a.Start();
			base.Start();
		}

		public override void Cancel()
		{
			foreach (Animator a in m_items)
				a.Cancel();
			base.Cancel();
		}
	}

	/// <summary>Animates layout changes; the stand-in changes at once.</summary>
	public class LayoutTransition : Java.Lang.Object
	{
	}
}

namespace Android.Views.Animations
{
	public class LinearInterpolator : Java.Lang.Object, Android.Animation.ITimeInterpolator
	{
		public float GetInterpolation(float input) => input;
	}
}
