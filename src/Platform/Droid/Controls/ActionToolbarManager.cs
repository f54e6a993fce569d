/*
 * Builds the toolbar's action menu from a menu resource and shows it through a presenter that may
 * use the full screen width, has no item count limit and keeps room for an overflow button. The
 * toolbar layout must contain a view with the id actionMenuView, and item callbacks are then set
 * on that same menu's builder.
 */
using AndroidX.AppCompat.View.Menu;
using AndroidX.AppCompat.Widget;

using Android.Views;
using Android.Content;

using AudioNote.Platform.Droid;

using MenuBuilder = AndroidX.AppCompat.View.Menu.MenuBuilder;

namespace AudioNote.Platform.Droid.Controls
{
	class ActionToolbarManager
	{
		ActionMenuView m_actionMenuView;

	    public IMenu Menu => m_actionMenuView.Menu;

		public ActionToolbarManager(Toolbar toolbar, int menuResourceID, MenuInflater menuInflater)
		{
			m_actionMenuView = toolbar.FindViewById<ActionMenuView>(Resource.Id.actionMenuView);

			IMenu menu = m_actionMenuView.Menu;
			// Clearing first stops items from an earlier inflation from doubling up.
			menu.Clear();

			var context = m_actionMenuView.Context;
			menuInflater.Inflate(menuResourceID, menu);

			var menuPresenter = new ActionMenuPresenter(context);
			menuPresenter.SetReserveOverflow(true);
			menuPresenter.SetWidthLimit(context.Resources.DisplayMetrics.WidthPixels, true);
			menuPresenter.SetItemLimit(int.MaxValue);

			// The presenter is registered with both the menu and the view before the update call,
			// so UpdateMenuView can build the item views.
			m_actionMenuView.PeekMenu().AddMenuPresenter(menuPresenter);
			m_actionMenuView.SetPresenter(menuPresenter);
			menuPresenter.UpdateMenuView(cleared: true);
		}

		public void SetMenuCallback (MenuBuilder.ICallback callback)
		{
			// The callback is set on the backing menu builder, which receives the item selections.
			var menuBuilder = m_actionMenuView.PeekMenu();
			menuBuilder.SetCallback (callback);
		}
	}
}
