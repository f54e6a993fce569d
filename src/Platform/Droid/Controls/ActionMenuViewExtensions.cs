using System;
using Android.Views;
using AndroidX.AppCompat.Widget;
using Java.Lang;
using Java.Lang.Reflect;
using AudioNote.Platform.Droid;


namespace AudioNote.Platform.Droid.Controls
{
    /// <summary>
    /// This is the best solution I could find to dynamically setting it up via
    /// C# whilst following Microsoft bindings guidelines to provide a best of both
    /// worlds solutions.
    /// https://learn.microsoft.com/en-us/xamarin/android/advanced-topics/reflection-and-linker
    /// should the AnddoridX maintainers expose this via a public setter it
    /// should be nothing more than a minor change to remove this.
    /// If the Android ActionMenuView gets access to presetner via another method we should
    /// remove this also.
    /// </summary>
    internal static class ActionMenuViewExtensions
    {
        /// <summary>
        /// Sets the presenter of the action menu view narrowed down to a particular type.
        /// </summary>
        /// <param name="actionMenuView">
        /// The action menu view where the Set is applied.
        /// </param>
        /// <param name="presenter">
        /// The presenter used.
        /// </param>
        public static void SetPresenter(this ActionMenuView actionMenuView, ActionMenuPresenter presenter)
        {
            var actionMenuViewClass = actionMenuView.Class;
            // setPresenter is not exposed by the binding, so it is looked up by its exact Java
            // name and parameter type. GetDeclaredMethod throws if either no longer matches.
            var targetMethod = actionMenuViewClass.GetDeclaredMethod(
                "setPresenter",
                Java.Lang.Class.FromType(typeof(ActionMenuPresenter)));
            // The presenter is passed as the single argument that matches the parameter type
            // looked up above.
            targetMethod.Invoke(actionMenuView, presenter);
        }
    }
}
