using System;
using System.Drawing;

namespace AudioNote.Model
{
	/// <summary>
	/// A tool used on a <see cref="Scribble"/>: its size in scribble units and the range the user may set it in.
	/// </summary>
	internal abstract class ScribbleInstrument : ICloneable
	{
		float m_size;

		protected ScribbleInstrument(float size)
		{
			// The constructor does not clamp; only the Size setter does.
			m_size = size;
		}

		/// <summary>
		/// Gets or sets the size (line width or diameter), kept within <see cref="MinSize"/> and
		/// <see cref="MaxSize"/>.
		/// </summary>
		public float Size
		{
			get { return m_size; }
			// The value is clamped to the instrument's range. For example, a pen set to 25 gets
			// 20, and one set to 0 gets 1.
			set { m_size = Math.Max(MinSize, Math.Min(value, MaxSize)); }
		}

		public abstract float MinSize { get; }

		public abstract float MaxSize { get; }

		public virtual object Clone()
		{
			// The copy is shallow. Colour is a struct and Text a string, so neither is shared in a
			// way an edit could reach.
			return MemberwiseClone();
		}
	}

	/// <summary>
	/// An instrument that leaves a coloured mark.
	/// </summary>
	internal abstract class DrawableScribbleInstrument : ScribbleInstrument
	{
		protected DrawableScribbleInstrument(float size, Color colour) : base(size)
		{
			Colour = colour;
		}

		public Color Colour { get; set; }
	}

	/// <summary>
	/// Draws thin opaque lines.
	/// </summary>
	internal class PenScribbleInstrument : DrawableScribbleInstrument
	{
		public PenScribbleInstrument() : base(3f, Color.Black)
		{
		}

		protected PenScribbleInstrument(float size, Color colour) : base(size, colour)
		{
		}

		public override float MinSize
		{
			get { return 1f; }
		}

		public override float MaxSize
		{
			get { return 20f; }
		}
	}

	/// <summary>
	/// Draws wide translucent lines.
	/// </summary>
	internal class HighlighterScribbleInstrument : PenScribbleInstrument
	{
		public HighlighterScribbleInstrument() : base(24f, Color.FromArgb(0x80, 0xFF, 0xEB, 0x3B))
		{
		}

		/// <summary>
		/// Initialises a highlighter with the size and colour of <paramref name="pen"/>.
		/// </summary>
		public HighlighterScribbleInstrument(PenScribbleInstrument pen) : this()
		{
			// The pen's size goes through the highlighter's range, so a default pen of 3 becomes
			// 8. The pen's colour, usually opaque, replaces the translucent default.
			Size = pen.Size;
			Colour = pen.Colour;
		}

		public override float MinSize
		{
			get { return 8f; }
		}

		public override float MaxSize
		{
			get { return 48f; }
		}
	}

	/// <summary>
	/// Places a numbered pin; its <see cref="Text"/> is the pin's label.
	/// </summary>
	internal class PinScribbleInstrument : DrawableScribbleInstrument
	{
		public PinScribbleInstrument() : base(32f, Color.FromArgb(0xE5, 0x39, 0x35))
		{
			Text = string.Empty;
		}

		/// <summary>
		/// Initialises a copy of <paramref name="other"/>.
		/// </summary>
		public PinScribbleInstrument(PinScribbleInstrument other) : this()
		{
			Size = other.Size;
			Colour = other.Colour;
			Text = other.Text;
		}

		public string Text { get; set; }

		public override float MinSize
		{
			// MinSize equals MaxSize, so the Size setter always yields 32.
			get { return 32f; }
		}

		public override float MaxSize
		{
			get { return 32f; }
		}
	}

	/// <summary>
	/// Removes the paths and pins it touches.
	/// </summary>
	internal class EraserScribbleInstrument : ScribbleInstrument
	{
		public EraserScribbleInstrument() : base(30f)
		{
		}

		public override float MinSize
		{
			get { return 10f; }
		}

		public override float MaxSize
		{
			get { return 80f; }
		}
	}
}
