using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Runtime;
using Android.OS;
using Android.Widget;
using Android.Util;
using Android.App;

namespace AudioNote.Platform.Droid.View.Mobile.Window
{
    /// <summary>
    /// Interface that facilitates removal of an AudioViewSubView from its superview.
    /// </summary>
    internal interface IAudioViewRemoveable
    {
        /// <summary>
        /// Remove this element from its parent.
        /// </summary>
        /// <remarks>
        /// This method is invoked on Android (instead of letting the layout handler remove the item) when the item has to be removed
        /// immediately (eg no animation is necessary to remove it). If an animation is necessary or it is preferable to remove the item
        /// during the layout stage, then the superview should remove the item.
        /// </remarks>
        void RemoveFromSuperview();
    }
}
