// Stand-in for Android's android.widget ImageView, ImageButton, ProgressBar, SeekBar and Toast (Xamarin.Android binding): state kept, toasts recorded on the Device.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public class ImageView : View
	{
		public ImageView(Context context) : base(context)
		{
		}

		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			int src = attrs?.GetAttributeResourceValue(AttributeSet.AndroidNs, "src", 0) ?? 0;
			if (src != 0)
				SetImageResource(src);
		}

		public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
		{
		}

		protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public Drawable Drawable { get; private set; }

		public int ImageResource { get; private set; }

		private ScaleType m_scaleType = ScaleType.FitCenter;

		public ScaleType GetScaleType() => m_scaleType;

		public ColorFilter ColorFilter { get; private set; }

		public Matrix ImageMatrix { get; set; } = new Matrix();

		public bool AdjustViewBounds { get; set; }

		public void SetScaleType(ScaleType scaleType) => m_scaleType = scaleType;

		public virtual void SetImageDrawable(Drawable drawable)
		{
			Drawable = drawable;
		}

		public virtual void SetImageResource(int resId)
		{
			ImageResource = resId;
			Drawable = resId == 0 ? null : Context.Resources.GetDrawable(resId);
		}

		public virtual void SetImageBitmap(Bitmap bm)
		{
			Drawable = bm == null ? null : new BitmapDrawable(Context.Resources, bm);
		}

		public void SetColorFilter(Color color)
		{
			ColorFilter = new PorterDuffColorFilter(color, PorterDuff.Mode.SrcAtop);
		}

		public void SetColorFilter(Color color, PorterDuff.Mode mode)
		{
			ColorFilter = new PorterDuffColorFilter(color, mode);
		}

		public void SetColorFilter(ColorFilter cf)
		{
			ColorFilter = cf;
		}

		public void ClearColorFilter()
		{
			ColorFilter = null;
		}

		public sealed class ScaleType : Java.Lang.Object
		{
			private readonly string m_name;

			private ScaleType(string name)
			{
				m_name = name;
			}

			public static readonly ScaleType Center = new ScaleType("CENTER");
			public static readonly ScaleType CenterCrop = new ScaleType("CENTER_CROP");
			public static readonly ScaleType CenterInside = new ScaleType("CENTER_INSIDE");
			public static readonly ScaleType FitCenter = new ScaleType("FIT_CENTER");
			public static readonly ScaleType FitXy = new ScaleType("FIT_XY");
			public static readonly ScaleType Matrix = new ScaleType("MATRIX");

			public override string ToString() => m_name;
		}
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context)
		{
			Clickable = true;
		}

		public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Clickable = true;
		}

		public ImageButton(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
		{
		}

		protected ImageButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}
	}

	public class ProgressBar : View
	{
		private int m_progress;

		public ProgressBar(Context context) : base(context)
		{
		}

		public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Max = attrs?.GetAttributeIntValue(AttributeSet.AndroidNs, "max", 100) ?? 100;
			m_progress = attrs?.GetAttributeIntValue(AttributeSet.AndroidNs, "progress", 0) ?? 0;
			Indeterminate = attrs?.GetAttributeBooleanValue(AttributeSet.AndroidNs, "indeterminate", false) ?? false;
		}

		public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
		{
		}

		protected ProgressBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public int Max { get; set; } = 100;

		public int Min { get; set; }

		public bool Indeterminate { get; set; }

		public virtual int Progress
		{
			get => m_progress;
			set => SetProgressInternal(value, false);
		}

		public void SetProgress(int progress, bool animate)
		{
			// The animate flag is ignored and the value is set at once. Android can animate the
			// change.
			SetProgressInternal(progress, false);
		}

		internal virtual void SetProgressInternal(int progress, bool fromUser)
		{
			m_progress = Math.Max(Min, Math.Min(Max, progress));
		}
	}

	public class SeekBar : ProgressBar
	{
		public SeekBar(Context context) : base(context)
		{
		}

		public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public SeekBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
		{
		}

		public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

		internal override void SetProgressInternal(int progress, bool fromUser)
		{
			int old = Progress;
			base.SetProgressInternal(progress, fromUser);
			if (old != Progress)
				ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, Progress, fromUser));
		}

		/// <summary>The user drags the thumb to a value.</summary>
		public void DragTo(int progress)
		{
			SetProgressInternal(progress, true);
		}

		public class ProgressChangedEventArgs : EventArgs
		{
			public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser)
			{
				SeekBar = seekBar;
				Progress = progress;
				FromUser = fromUser;
			}

			public SeekBar SeekBar { get; }

			public int Progress { get; }

			public bool FromUser { get; }
		}
	}

	public enum ToastLength
	{
		Short = 0,
		Long = 1
	}

	/// <summary>A toast: shown toasts are listed on the Device for the host to print.</summary>
	public class Toast : Java.Lang.Object
	{
		private Toast(Context context, string text, ToastLength duration)
		{
			Context = context;
			Text = text;
			Duration = duration;
		}

		public Context Context { get; }

		public string Text { get; private set; }

		public ToastLength Duration { get; set; }

		public static Toast MakeText(Context context, string text, ToastLength duration)
		{
			return new Toast(context, text, duration);
		}

		public static Toast MakeText(Context context, Java.Lang.ICharSequence text, ToastLength duration)
		{
			return new Toast(context, text?.ToString(), duration);
		}

		public static Toast MakeText(Context context, int resId, ToastLength duration)
		{
			return new Toast(context, context.Resources.GetString(resId), duration);
		}

		public void SetText(string text)
		{
			Text = text;
		}

		/// <summary>
		/// The toast stays in Device.Toasts until Cancel removes it, whatever its Duration. Android
		/// hides it once the short or long duration ends.
		/// </summary>
		public void Show()
		{
			lock (Android.App.Device.Toasts)
				Android.App.Device.Toasts.Add(this);
		}

		public void Cancel()
		{
			lock (Android.App.Device.Toasts)
				Android.App.Device.Toasts.Remove(this);
		}

		/// <summary>
		/// This gives the toast's text, whereas Android's Toast keeps Object's default ToString.
		/// </summary>
		public override string ToString() => Text;
	}
}
