/*
 * Adapts an AbstractAction to a native Android menu item. Changes to the action's Enabled, Visible
 * and Text are pushed to the item, and taps on the item call PerformAction. The item can be
 * attached at construction or later through NativeMenuItem, and attaching pushes the current
 * values so both start in sync.
 */
using System;

using Android.Views;

using AudioNote.Controller;

namespace AudioNote.Platform.Droid.Forms
{
  class MenuItemAction : AbstractAction
  {
    private IMenuItem m_nativeMenuItem;
    private MenuItemClickHandler m_clickHandler;

    public IMenuItem NativeMenuItem
    {
      get { return m_nativeMenuItem; }
      set
      {
        // Assigning the same item again is ignored; a different item gets the click listener and
        // the current values.
        if (value != m_nativeMenuItem)
        {
          m_nativeMenuItem = value;
          ConnectNativeMenuItem();
        }
      }
    }

    public MenuItemAction() : base()
    {
      m_nativeMenuItem = null;

      Enabled = true;
      Visible = true;
      // One handler is created and reused for any item attached later.
      m_clickHandler = new MenuItemClickHandler(this);

      // Each property-change event forwards the new value to the native item, which is a no-op
      // while none is attached.
      EnabledChanged += (o, e) => { SetEnabled(Enabled); };

      VisibleChanged += (o, e) => { SetVisible(Visible); };

      TextChanged += (o, e) => { SetText(Text); };
    }

    public MenuItemAction(IMenuItem nativeMenuItem) : this()
    {
      // Chains to the default constructor so the handler and the subscriptions exist before
      // connecting.
      m_nativeMenuItem = nativeMenuItem;
      ConnectNativeMenuItem();
    }

    private void ConnectNativeMenuItem()
    {
      if (m_nativeMenuItem == null)
      {
        return;
      }

      m_nativeMenuItem.SetOnMenuItemClickListener(m_clickHandler);

      // Update native handle to use values for the action
      SetVisible(Visible);
      SetEnabled(Enabled);
      SetText(Text);
    }

    private void SetEnabled(bool enabled)
    {
      if (m_nativeMenuItem == null)
      {
        return;
      }

      m_nativeMenuItem.SetEnabled(enabled);
    }

    private void SetVisible(bool visible)
    {
      if (m_nativeMenuItem != null)
      {
        m_nativeMenuItem.SetVisible(visible);
      }
    }

    private void SetText(string text)
    {
      // A null text is not pushed, so the item keeps its existing title.
      if (m_nativeMenuItem != null && text != null)
      {
#pragma warning disable CA1416 // Validate platform compatibility
        m_nativeMenuItem.SetTitle(text);
#pragma warning restore CA1416 // Validate platform compatibility
      }
    }

    /// <summary>
    /// Derives from Java.Lang.Object so Android can hold it as a listener through JNI, and keeps a
    /// reference back to its owning action.
    /// </summary>
    private class MenuItemClickHandler : Java.Lang.Object, IMenuItemOnMenuItemClickListener
    {
      // Because of how this event is handled through JNI as done in the legacy bindings
      // the action being used needs to be visible to the biding because we cannot hook
      // in a Xamarin.Forms command directly.
      private MenuItemAction m_itemAction;
      
      public MenuItemClickHandler(MenuItemAction owner)
      {
        if (owner == null)
        {
          throw new ArgumentNullException("owner");
        }

        m_itemAction = owner;
      }

#region IMenuItemOnMenuItemClickListener Interface

    public bool OnMenuItemClick(IMenuItem item)
    {
      m_itemAction.PerformAction();
      // Returning true tells Android the click was handled.
      return true;
    }
#endregion
    }
  }
}
