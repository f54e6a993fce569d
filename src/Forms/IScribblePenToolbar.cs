using System;
using System.Collections.Generic;

namespace AudioNote.Forms
{
	internal interface IScribblePenToolbar
	{
		event EventHandler SelectedColourChanged;
		/// <summary>
		/// Raised when NormalisedSize changes; read the property for the new value.
		/// </summary>
		event EventHandler SizeChanged;

		/// <summary>
		/// Settable, so the colours offered can be replaced at runtime.
		/// </summary>
		IList<System.Drawing.Color> Palette { get; set; }
		System.Drawing.Color SelectedColour { get; set; }
		/// <value>Floating point value between 0.0 and 1.0 indicating the size of the brush, where 0.5 maps to the pixel size of the physical pen.</value>
		float NormalisedSize { get; set; }

		bool ColourPickerVisible { get; set; }
		bool SizeSliderVisible { get; set; }
	}
}
