/*
 * Hosts the notes pane: an editable text view with an empty-state placeholder, a header showing a
 * scribble thumbnail or placeholder icons, and a right pane with a time display and a colour list.
 * The text view is exposed through TextView, and its focus, text and read-only changes all feed
 * one placeholder rule. Callers drive editing mode through MaximiseNotesTextView and
 * RestoreNotesTextView, which narrow and restore the right pane and raise editing events on each
 * transition. Clicks on the header and on the slide placeholder are re-raised as controller-facing
 * events.
 */
using System;

using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Content.Res;
using Android.Text;

using AudioNote.Controller;
using AudioNote.Platform.Droid.Adapter;
using AudioNote.Platform.Droid.Controls;
using AudioNote.Forms;
using AudioNote.Util;
using AudioNote.Model;

using AndroidX.Core.Content;


namespace AudioNote.Platform.Droid.Forms
{
  using View = Android.Views.View;

  class NotesViewFragment : RecScreenFragmentBase, ITextPaneViewController
  {
    ANEditText m_notesTextView;
    LinearLayout m_placeholderContainer;
    ScribbleView m_scribbleView;

    ViewGroup m_thumbnailContainer;
    ViewGroup m_thumbnailPlaceholderContainer;
    ImageView m_thumbnailImagePanePlaceholder;
    ImageView m_thumbnailSlidePlaceholder;
    View m_thumbnailDivider;
    
    RelativeLayout m_rightPane;
    TextView m_timeDisplay;
    ListView m_colourListView;
    ColourListAdapter m_colourListAdapter;
    ColourListController m_colourListController;

    bool m_editing = false;
    /// <summary>
    /// Right-pane width saved when the colour list is minimised; it stays 0 until the first
    /// minimise, which keeps RestoreColoursList from acting before then.
    /// </summary>
    int m_originalRightPaneWidth;

    public event EventHandler TextEditingStarted;
    public event EventHandler TextEditingFinished;
    public event EventHandler ThumbnailClicked;
    public event EventHandler ThumbnailSlidePlaceholderClicked;

    public bool TextEditing
    {
      get { return m_editing; }
      private set
      {
        // Events fire only on a real change, so repeated MaximiseNotesTextView calls raise
        // TextEditingStarted once.
        if (m_editing == value)
        {
          return;
        }

        m_editing = value;

        if (m_editing)
          OnTextEditingStarted();
        else
          OnTextEditingFinished();
      }
    }

    public ANColourListBase ColoursTableViewManager
    {
      get { return m_colourListController; }
    }

    public ITextViewController TextView { get; private set; }
    public bool ColoursListMinimised { get; private set; }

    public bool ThumbnailPlaceholderVisible
    {
      get { return m_thumbnailPlaceholderContainer.Visibility == ViewStates.Visible; }
      // Gone rather than Invisible, so hidden header parts give up their layout space.
      set { m_thumbnailPlaceholderContainer.Visibility = (value ? ViewStates.Visible : ViewStates.Gone); }
    }

    public bool ThumbnailSlidePlaceholderVisible
    {
      get { return m_thumbnailSlidePlaceholder.Visibility == ViewStates.Visible; }
      set
      {
        // The divider is shown and hidden together with the slide placeholder.
        var visibility = value ? ViewStates.Visible : ViewStates.Gone;
        m_thumbnailSlidePlaceholder.Visibility = visibility;
        m_thumbnailDivider.Visibility = visibility;
      }
    }

    public bool ThumbnailViewVisible
    {
      get { return m_thumbnailContainer.Visibility == ViewStates.Visible; }
      set { m_thumbnailContainer.Visibility = (value ? ViewStates.Visible : ViewStates.Gone); }
    }
    
    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
      View inflatedView = inflater.Inflate(Resource.Layout.note_fragment, container, false);

      m_rightPane = inflatedView.FindViewById<RelativeLayout>(Resource.Id.RightPane);
      m_timeDisplay = m_rightPane.FindViewById<TextView>(Resource.Id.MainActivityTimeDisplay);

      Color c = Resources.GetColor(Resource.Color.AppAccentColor, null);
      var filter = new PorterDuffColorFilter(c, PorterDuff.Mode.SrcAtop);
      inflatedView.FindViewById<ImageView>(Resource.Id.NotesPanePlaceholderImg).SetColorFilter(filter);

      m_notesTextView = inflatedView.FindViewById<ANEditText>(Resource.Id.NotesTextView);
      TextView = m_notesTextView;
      m_notesTextView.ReadOnlyChanged += NotesTextView_ReadOnlyChanged;
      m_placeholderContainer = inflatedView.FindViewById<LinearLayout>(Resource.Id.NotesPlaceholderContainer);
      // Focus and text changes both rerun the placeholder rule; on a text change the current focus
      // is read from the sender.
      m_notesTextView.FocusChange += (sender, e) => { UpdatePlaceholderVisibility(e.HasFocus); };
      m_notesTextView.TextChanged += (sender, e) => { UpdatePlaceholderVisibility((sender as ANEditText).HasFocus); };

      m_scribbleView = inflatedView.FindViewById<ScribbleView>(Resource.Id.NotePaneScribbleView);

      m_thumbnailContainer = inflatedView.FindViewById<ViewGroup>(Resource.Id.NotePaneHeaderContainer);
      // A tap anywhere on the header container raises ThumbnailClicked.
      m_thumbnailContainer.Click += ScribbleView_Click;

      m_thumbnailPlaceholderContainer = m_thumbnailContainer.FindViewById<ViewGroup>(Resource.Id.NotePaneHeaderPlaceholder);
      m_thumbnailImagePanePlaceholder = m_thumbnailPlaceholderContainer.FindViewById<ImageView>(Resource.Id.NotePaneHeaderPlaceholderImageMenuImg);
      m_thumbnailSlidePlaceholder = m_thumbnailPlaceholderContainer.FindViewById<ImageView>(Resource.Id.NotePaneHeaderPlaceholderSlideMenuImg);
      m_thumbnailDivider = m_thumbnailPlaceholderContainer.FindViewById<View>(Resource.Id.NotePaneHeaderPlaceholderDivider);

      Color placeholderImgColour = new Color(ContextCompat.GetColor(Activity, Resource.Color.AppAccentColor));
      var placeholderImgFilter = new PorterDuffColorFilter(placeholderImgColour, PorterDuff.Mode.SrcAtop);
      m_thumbnailImagePanePlaceholder.SetColorFilter(placeholderImgFilter);
      m_thumbnailSlidePlaceholder.SetColorFilter(placeholderImgFilter);

      m_thumbnailSlidePlaceholder.Click += ThumbnailSlidePlaceholder_Click;

      m_colourListView = inflatedView.FindViewById<ListView>(Resource.Id.RightPane_Tags_ListView);
      // The adapter and controller refer to each other: the controller is built with the adapter,
      // then set as its ViewController, before the adapter is attached to the list and given item
      // clicks.
      m_colourListAdapter = new ColourListAdapter(inflater, true);
      m_colourListController = new ColourListController(m_colourListView.Context, m_colourListAdapter);
      m_colourListAdapter.ViewController = m_colourListController;
      m_colourListView.Adapter = m_colourListAdapter;
      m_colourListView.ItemClick += m_colourListAdapter.HandleListItemClicked;

      ColoursListMinimised = false;

      return inflatedView;
    }

    public void UpdateTimeDisplay(int seconds, bool isRecording)
    {
      if (m_timeDisplay != null)
      {
        // Hours are unpadded, and minutes and seconds use two digits; for example 3725 seconds
        // gives 1:02:05. The text uses the alert colour while recording.
        TimeSpan t = TimeSpan.FromSeconds(seconds);
        m_timeDisplay.Text = string.Format("{0:D}:{1:D2}:{2:D2}",
                                    t.Hours,
                                    t.Minutes,
                                    t.Seconds);
        if (isRecording)
        {
          m_timeDisplay.SetTextColor(Resources.GetColor(Resource.Color.AppAlertColor, null));
        }
        else
        {
          m_timeDisplay.SetTextColor(Resources.GetColor(Resource.Color.ANEditTextColor, null));
        }
      }
    }

    public void MinimiseColoursList()
    {
      // Only acts while the text view has focus; otherwise nothing changes, including the saved
      // width.
      if (m_notesTextView.HasFocus)
      {
        ColoursListMinimised = true;
        m_timeDisplay.Visibility = ViewStates.Gone;
        // The current width is saved before shrinking so a later restore can put it back; the pane
        // then narrows to the rounded ColoursIconWidth dimension.
        m_originalRightPaneWidth = m_rightPane.Width;

        int width = (int)(Math.Round(Resources.GetDimension(Resource.Dimension.ColoursIconWidth)));
        m_rightPane.LayoutParameters.Width = width;
      }
    }

    public void RestoreColoursList()
    {
      // Does nothing until a width has been saved by MinimiseColoursList.
      if (m_originalRightPaneWidth > 0)
      {
        ColoursListMinimised = false;
        m_rightPane.LayoutParameters.Width = m_originalRightPaneWidth;
        m_timeDisplay.Visibility = ViewStates.Visible;
      }
    }

    public void MaximiseNotesTextView()
    {
      // The editing flag is set first, so TextEditingStarted fires even when minimising is skipped
      // because the text view has no focus.
      TextEditing = true;
      MinimiseColoursList();
    }

    public void RestoreNotesTextView()
    {
      // Runs in the reverse order of MaximiseNotesTextView: the pane is restored first, then
      // editing is finished.
      RestoreColoursList();
      TextEditing = false;
    }

    public void UpdateThumbnail(ImageSetBase imageSet, Scribble scribble)
    {
      if (m_scribbleView != null)
      {
        // Does nothing before OnCreateView has found the scribble view; the thumbnail is then set
        // to RatioFit scaling with the slide fitted to the view.
        m_scribbleView.Controller.SetScribbleAndSlide(scribble, imageSet);
        m_scribbleView.Controller.SetScaleType(ScribbleViewController.ScaleTypes.RatioFit, true);
        m_scribbleView.Controller.FitSlideToView = true;
      }
    }

    /// <summary>
    /// The placeholder shows only when the text view is editable, unfocused and empty; for example,
    /// an empty read-only view still hides it.
    /// </summary>
    private void UpdatePlaceholderVisibility(bool hasFocus)
    {
      if (TextView.ReadOnly)
      {
        m_placeholderContainer.Visibility = ViewStates.Invisible;
        return;
      }

      // Is the text view empty and not focussed
      if (!hasFocus)
      {
        if (m_notesTextView.Length() == 0)
        {
          m_placeholderContainer.Visibility = ViewStates.Visible;
        }
        else
        {
          m_placeholderContainer.Visibility = ViewStates.Invisible;
        }
      }
      // Text view is focussed
      else
      {
        m_placeholderContainer.Visibility = ViewStates.Invisible;
      }
    }

    private void OnTextEditingStarted()
    {
      // Raised with this fragment as sender and new empty args.
      if (TextEditingStarted != null)
      {
        TextEditingStarted(this, new EventArgs());
      }
    }

    private void OnTextEditingFinished()
    {
      if (TextEditingFinished != null)
      {
        TextEditingFinished(this, new EventArgs());
      }
    }

    private void NotesTextView_ReadOnlyChanged(object sender, EventArgs e)
    {
      UpdatePlaceholderVisibility((sender as ANEditText).HasFocus);
    }

    private void ScribbleView_Click(object sender, EventArgs e)
    {
      ThumbnailClicked?.Invoke(this, new EventArgs());
    }
    private void ThumbnailSlidePlaceholder_Click(object sender, EventArgs e)
    {
      ThumbnailSlidePlaceholderClicked?.Invoke(this, new EventArgs());
    }
  }
}
