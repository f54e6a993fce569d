/*
 * Shows a time-limit region as a plain view whose only state is a fill colour. The colour is
 * converted to an Android colour and applied by updating an existing ColorDrawable background, or
 * by creating one.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AudioNote.View.Mobile.Window;

using CColor = System.Drawing.Color;

using AColor = Android.Graphics.Color;

namespace AudioNote.Platform.Droid.View.Mobile.Window
{
	internal class TimeLimitElement : ViewElement, IAudioViewTimeLimitView
	{
		private CColor m_bgColour;

		public TimeLimitElement(Context context) : base(context)
		{
			Initialize();
		}

		public TimeLimitElement(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize();
		}

		public TimeLimitElement (Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Initialize();
		}

		private void Initialize()
		{
			m_bgColour = CColor.Transparent;
		}

		public CColor Colour
		{
			get { return m_bgColour; }
			set
			{
				// The colour starts as transparent, so setting Transparent first does nothing, and
				// the background stays unset until a different colour arrives.
				if (m_bgColour != value)
				{
					m_bgColour = value;
					var cd = Background as ColorDrawable;
					var color = new global::Android.Graphics.Color(value.ToArgb());

					if (cd == null)
						Background = new ColorDrawable(color);
					else
						cd.Color = color;
				}
			}
		}
	}
}
