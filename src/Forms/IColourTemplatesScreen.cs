/*
 * Window contract for listing colour templates, opening an editor and refreshing the list.
 */
using AudioNote.Model;

namespace AudioNote.Forms
{
	internal interface IColourTemplatesScreen : IWindow
	{
		void StartEditor(ColourKey colourKey);
		ColourKey GetListItem(int position);

		void NotifyDataSetChanged();
		void FinishSelectionMode();
	}
}
