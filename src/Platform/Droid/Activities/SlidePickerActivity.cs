/*
 * Shows the slides of the current recording's selected deck and returns the user's choice to the
 * calling activity through its result. LoadSlides feeds the deck from
 * AppControllerBase.SharedInstance.CurrentRecording into the SlidePickerFragment and hooks its
 * SlidePicked event. A pick sets an Ok result holding the slide position. The replace-deck menu
 * item sets an Ok result holding a true flag instead. If no deck is available or loading throws,
 * the user is prompted and the activity finishes with Canceled.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AudioNote.Controller;
using AudioNote.Model;
using AudioNote.Platform.Droid.Forms;
using AudioNote.Util;

namespace AudioNote.Platform.Droid.Activities
{
    [Activity(Label = "@string/slidePickerTitle", Theme = "@style/Theme.Selletor.NoActionBar", ParentActivity = typeof(RecordActivity))]
    [System.Reflection.Obfuscation(Exclude = true, Feature = "renaming", ApplyToMembers = false)]
    internal class SlidePickerActivity : AbstractActivity
    {
        [System.Reflection.Obfuscation(Exclude = true, Feature = "renaming", ApplyToMembers = true)]
        public class BundleKeys
        {
            /// <summary>
            /// These are intent extra names. Both Ok results share Result.Ok, so the caller tells
            /// them apart by which extra is present.
            /// </summary>
            public const string SelectedSlidePosition_int = "SelectedSlidePosition_int";
            public const string ReplaceSlideDeck_bool = "ReplaceSlideDeck_bool";
        }

        MenuItemAction m_replaceDeckAction;

        [System.Reflection.Obfuscation(Exclude = true, Feature = "renaming")]
        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.SlidePickerView);

            Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar)!;
            SetSupportActionBar(toolbar);
            SupportActionBar!.SetDisplayHomeAsUpEnabled(true);

            try
            {
                LoadSlides();
            }
            catch (Exception e)
            {
                Log.SharedInstance.LogException(Log.Severity.WARNING, e);
                // Exceptions thrown while loading, including a missing fragment or a failed cast
                // in LoadSlides, also end in the error prompt.
                ShowLoadErrorAndClose();
            }
        }

        [System.Reflection.Obfuscation(Exclude = true, Feature = "renaming")]
        public override bool OnCreateOptionsMenu(IMenu? menu)
        {
            MenuInflater!.Inflate(Resource.Menu.chatMessageMenu, menu);

            var replaceDeckMenuItem = menu!.FindItem(Resource.Id.replaceDeckMenu)!;
            m_replaceDeckAction = new MenuItemAction(replaceDeckMenuItem);
            m_replaceDeckAction.ActionPerformed += ReplaceDeckAction_ActionPerformed;

            return base.OnCreateOptionsMenu(menu);
        }

        void LoadSlides()
        {
            var deckPicker = (SlidePickerFragment)SupportFragmentManager.FindFragmentById(Resource.Id.slidePicker_fragment)!;
            deckPicker.SlidePicked += PickerFragment_SlidePicked;

            var currentRecordingController = AppControllerBase.SharedInstance.CurrentRecording;
            if (currentRecordingController is not null &&
                currentRecordingController.SelectedSlideDeck is not null)
            {
                deckPicker.Slides = currentRecordingController.SelectedSlideDeck;
                // A negative LastSelectedSlideIndex skips this, so the fragment's
                // NextSlidePosition is not set. A last index of 3 sets it to 4, the slide after
                // the last one chosen.
                if (currentRecordingController.LastSelectedSlideIndex >= 0)
                {
                    deckPicker.NextSlidePosition = currentRecordingController.LastSelectedSlideIndex + 1;
                }
            }
            else
            {
                // Reached when there is no current recording or it has no selected deck.
                ShowLoadErrorAndClose();
            }
        }

        void PickerFragment_SlidePicked(object? sender, EventArgs e)
        {
            SetActivityResultForSelectedSlide();
            Finish();
        }

        void SetActivityResultForSelectedSlide()
        {
            // The fragment is looked up again instead of kept in a field, so its
            // SelectedSlidePosition is read when the pick event fires.
            var deckPicker = (SlidePickerFragment)SupportFragmentManager.FindFragmentById(Resource.Id.slidePicker_fragment)!;

            Intent data = new Intent();

            data.PutExtra(BundleKeys.SelectedSlidePosition_int, deckPicker.SelectedSlidePosition);

            SetResult(Result.Ok, data);
        }

        void SetActivityResultForReplaceSlideDeck()
        {
            Intent data = new Intent();

            data.PutExtra(BundleKeys.ReplaceSlideDeck_bool, true);

            SetResult(Result.Ok, data);
        }

        async void ShowLoadErrorAndClose()
        {
            // The prompt is awaited, so the result is set and the activity closed only after the
            // user dismisses it.
            await AppControllerBase.SharedInstance.PromptUser(
                Resources!.GetString(Resource.String.slideLoadError_Title)!,
                Resources!.GetString(Resource.String.slideLoadError_Message)!);

            SetResult(Result.Canceled);
            Finish();
        }

        void ReplaceDeckAction_ActionPerformed(object? sender, UserActionEventArgs e)
        {
            SetActivityResultForReplaceSlideDeck();
            Finish();
        }
    }
}
