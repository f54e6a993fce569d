/*
 * Hosts the image pane: a scribble view showing the current image set with its scribble, a group
 * of four placeholder tiles, a separate disabled placeholder, and a floating action button with a
 * speed-dial menu. Native clicks are turned into the events of IImagePaneViewController. The
 * controller then sets content through UpdateImage and placeholder state through
 * UpdatePlaceholderContent and UpdatePlaceholderVisibility. Two flags, m_visible and
 * m_placeholderEnabledMode, together decide which placeholder container shows and whether the
 * button is offered. View fields are only filled in OnCreateView, so methods that touch views
 * depend on it having run, and OnDestroy removes the subscriptions it made.
 */
using System;

using Android.OS;
using Android.Views;
using Android.Animation;
using Android.Widget;
using Android.Graphics;
using Android.Content.Res;

using AudioNote.Controller;
using AudioNote.Forms;
using AudioNote.Model;
using AudioNote.Properties;
using AudioNote.Util;

using AudioNote.Platform.Droid.Controls;
using AudioNote.Platform.Droid.Util;
using AndroidX.Core.Content;

namespace AudioNote.Platform.Droid.Forms
{
  using View = Android.Views.View;

  internal class ImageViewFragment : RecScreenFragmentBase, IImagePaneViewController
  {
    /// <summary>
    /// Screen heights below this many dp hide the placeholder labels; see UpdateForConfiguration.
    /// </summary>
    private const int Compact_Screen_Height_Dp = 380;
    /// <summary>
    /// Length in milliseconds of each placeholder cross-fade.
    /// </summary>
    private const int Animation_Duration = 250;

    /// <summary>
    /// Last visibility requested through UpdatePlaceholderVisibility, stored even when the views
    /// are not yet available.
    /// </summary>
    bool m_visible = false;
    /// <summary>
    /// Chooses which container shows while placeholders are visible: true for the four-tile
    /// container, false for the disabled container.
    /// </summary>
    bool m_placeholderEnabledMode = false;
    /// <summary>
    /// Kept in fields so a new cross-fade can cancel a running one before it starts.
    /// </summary>
    ObjectAnimator m_placeholderEnabledAnimation;
    ObjectAnimator m_placeholderDisabledAnimation;

    /// <summary>
    /// The disabled container and the tile container are swapped by cross-fading; the tile
    /// container nests a top and a bottom row, each holding a left and a right tile.
    /// </summary>
    LinearLayout m_placeHolderDisabledContainer;
    LinearLayout m_placeHolderContainer;
    LinearLayout m_placeHolderContainerTop;
    LinearLayout m_placeHolderContainerTopLeft;
    LinearLayout m_placeHolderContainerTopRight;
    LinearLayout m_placeHolderContainerBottom;
    LinearLayout m_placeHolderContainerBottomLeft;
    LinearLayout m_placeHolderContainerBottomRight;

    ANFloatingActionButton m_fab;
    SpeedDialAnimator m_speedDialAnimator;
    View m_scribbleFab;
    View m_deleteFab;

    TextView m_placeHolderCameraLabel;
    TextView m_placeHolderSlideLabel;
    TextView m_placeHolderGalleryLabel;
    TextView m_placeHolderScribbleLabel;

    ImageView m_placeHolderCameraImg;
    ImageView m_placeHolderSlideImg;
    ImageView m_placeHolderGalleryImg;
    ImageView m_placeHolderScribbleImg;

    ScribbleView m_scribbleView;
  
    /// <summary>
    /// Tile events forward the native sender and args unchanged, while the button and scribble-view
    /// events are raised with this fragment and new empty args.
    /// </summary>
    public event EventHandler PlaceholderCameraTapped;
    public event EventHandler PlaceholderSlideTapped;
    public event EventHandler PlaceholderGalleryTapped;
    public event EventHandler PlaceholderScribbleTapped;
    public event EventHandler MenuButtonScribbleTapped;
    public event EventHandler MenuButtonDeleteContentTapped;
    public event EventHandler ScribbleViewTapped;
    
    public ImageViewFragment() : base()
    {
    }
    
    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
      // Inflated without attaching to the container; the fragment framework attaches the returned
      // view.
      View inflatedView = inflater.Inflate(Resource.Layout.image_fragment, container, false);

      InitPlaceholders(inflatedView);

      m_scribbleView = inflatedView.FindViewById<ScribbleView>(Resource.Id.ImagePaneScribbleImg);
      // Interaction is switched on for the scribble view, and its clicks are reported as
      // ScribbleViewTapped.
      m_scribbleView.Controller.UserInteractionEnabled = true;
      m_scribbleView.Click += ScribbleView_Click;

      InitFab(inflatedView);

      return inflatedView;
    }

    public override void OnDestroy()
    {
      // The top-right tile is null-checked here as in InitPlaceholders, which only attaches its
      // handler when the view was found.
      if (m_placeHolderContainerTopRight != null)
      {
        m_placeHolderContainerTopRight.Click -= PlaceHolderContainerTopRight_Click;
      }

      m_placeHolderContainerTopLeft.Click -= PlaceHolderContainerTopLeft_Click;
      m_placeHolderContainerBottomLeft.Click -= PlaceHolderContainerBottomLeft_Click;
      m_placeHolderContainerBottomRight.Click -= PlaceHolderContainerBottomRight_Click;
      m_scribbleFab.Click -= ScribbleFab_Click;
      m_deleteFab.Click -= DeleteFab_Click;
      m_scribbleView.Click -= ScribbleView_Click;

      // The slide image may be null, hence the conditional call; the fields are then cleared so no
      // disposed wrappers stay referenced.
      m_placeHolderCameraImg.Dispose();
      m_placeHolderSlideImg?.Dispose();
      m_placeHolderGalleryImg.Dispose();
      m_placeHolderScribbleImg.Dispose();

      m_placeHolderCameraImg = null;
      m_placeHolderSlideImg = null;
      m_placeHolderGalleryImg = null;
      m_placeHolderScribbleImg = null;

      base.OnDestroy();
    }

    public void UpdatePlaceholderContent(bool enabled)
    {
      // The mode is always stored, but the views are only re-faded while placeholders are shown;
      // otherwise the next visibility call picks the new mode up.
      m_placeholderEnabledMode = enabled;

      if (m_visible)
      {
        UpdatePlaceholderVisibility(m_visible, true);
      }
    }

    public void UpdatePlaceholderVisibility(bool visible, bool animate = true)
    {
      // Stored before the null check, so a request made before the views exist is still kept in
      // the flag.
      m_visible = visible;

      if (m_placeHolderContainer == null || m_placeHolderDisabledContainer == null)
      {
        return;
      }

      // Stops any running fade so two animators do not drive the same alpha at once.
      m_placeholderEnabledAnimation?.Cancel();
      m_placeholderDisabledAnimation?.Cancel();

      // The animated path cross-fades both containers. Example: in enabled mode eStart is 0, so
      // the tile container goes from alpha 0 to 1 and ends Visible, while dStart is 1, so the
      // disabled container goes from 1 to 0 and ends Invisible. Disabled mode reverses both.
      if (visible && animate)
      {
        int eStart = 0;
        int dStart = 0;

        // If the container is visible already it needs to be shown before animation commencing
        // If the container is hidden it needs to be made visible to be animated but set to transparent
        // We also need to set what the initial alpha and the for the other container is.
        if (m_placeholderEnabledMode)
        {
          eStart = 0;
          m_placeHolderContainer.Visibility = ViewStates.Visible;
        }
        else
        {
          eStart = 1;
          m_placeHolderDisabledContainer.Visibility = ViewStates.Visible;
        }

        // The two containers always fade in opposite directions.
        dStart = 1 - eStart;

        // Animations to show new and hide old simultaneously
        m_placeholderEnabledAnimation = ObjectAnimator.OfFloat(m_placeHolderContainer, "alpha", eStart, 1 - eStart);
        m_placeholderEnabledAnimation.SetDuration(Animation_Duration);
        
        // Visibility is settled only after the fade finishes, so a faded-out container ends
        // Invisible and stops receiving touches.
        m_placeholderEnabledAnimation.AnimationEnd += (sender, e) =>
        {
          m_placeHolderContainer.Visibility = eStart == 0 ? ViewStates.Visible : ViewStates.Invisible;
        };

        m_placeholderDisabledAnimation = ObjectAnimator.OfFloat(m_placeHolderDisabledContainer, "alpha", dStart, 1 - dStart);
        m_placeholderDisabledAnimation.SetDuration(Animation_Duration);

        m_placeholderDisabledAnimation.AnimationEnd += (sender, e) =>
        {
          m_placeHolderDisabledContainer.Visibility = dStart == 0 ? ViewStates.Visible : ViewStates.Invisible;
        };

        // The set runs both fades in parallel for the same duration.
        var animation = new AnimatorSet();
        animation.PlayTogether(m_placeholderEnabledAnimation, m_placeholderDisabledAnimation);
        animation.Start();
      }
      else // Immediate changes to set what the view should look like
      {
        // Alpha is reset because an earlier fade may have left a container transparent; after
        // that, visibility alone decides what shows.
        m_placeHolderContainer.Alpha = 1;
        m_placeHolderDisabledContainer.Alpha = 1;

        // Visible shows exactly one container, chosen by the mode; hidden hides both.
        if (visible)
        {
          m_placeHolderContainer.Visibility = m_placeholderEnabledMode ? ViewStates.Visible : ViewStates.Invisible;
          m_placeHolderDisabledContainer.Visibility = m_placeholderEnabledMode ? ViewStates.Invisible : ViewStates.Visible;
        }
        else
        {
          m_placeHolderContainer.Visibility = ViewStates.Invisible;
          m_placeHolderDisabledContainer.Visibility = ViewStates.Invisible;
        }
      }

      // The button is offered only when placeholders are hidden and the mode is enabled. For
      // example, visible false with the mode true shows it, and any visible placeholder hides it.
      m_fab.SetVisibility((!visible && m_placeholderEnabledMode), animate);
    }

    /// <summary>
    /// Toggles taps on the four tiles without changing what they look like; tiles not yet looked up
    /// are skipped.
    /// </summary>
    public void SetPlaceholderInteractionEnabled(bool enabled)
    {
      if (m_placeHolderContainerTopLeft != null)
      {
        m_placeHolderContainerTopLeft.Enabled = enabled;
      }
      if (m_placeHolderContainerTopRight != null)
      {
        m_placeHolderContainerTopRight.Enabled = enabled;
      }
      if (m_placeHolderContainerBottomLeft != null)
      {
        m_placeHolderContainerBottomLeft.Enabled = enabled;
      }
      if (m_placeHolderContainerBottomRight != null)
      {
        m_placeHolderContainerBottomRight.Enabled = enabled;
      }
    }

    public void UpdateImage(ImageSetBase imageSet, Scribble scribble)
    {
      // Does nothing until OnCreateView has assigned the scribble view.
      m_scribbleView?.Controller.SetScribbleAndSlide(scribble, imageSet);
    }
    
    public override void OnConfigurationChanged(Configuration newConfig)
    {
      base.OnConfigurationChanged(newConfig);

      // Reapplies the compact-height label rule after a rotation or resize.
      UpdateForConfiguration(newConfig);
    }

    public void FragmentShown()
    {
      // Re-evaluates the button from the stored flags, always animated, when the fragment comes on
      // screen.
      m_fab.SetVisibility((!m_visible && m_placeholderEnabledMode), true);
    }

    private void UpdateForConfiguration(Configuration newConfig)
    {
      // Example: a ScreenHeightDp of 360 is below 380, so the labels become Gone and take no
      // space; at 380 or more they are Visible.
      var configVisibility = newConfig.ScreenHeightDp < Compact_Screen_Height_Dp ? ViewStates.Gone : ViewStates.Visible;

      m_placeHolderCameraLabel.Visibility = configVisibility;
      m_placeHolderGalleryLabel.Visibility = configVisibility;
      m_placeHolderScribbleLabel.Visibility = configVisibility;
      if (m_placeHolderSlideLabel != null)
      {
        m_placeHolderSlideLabel.Visibility = configVisibility;
      }
    }

    private void InitPlaceholderImageViews()
    {
      // One accent-colour filter tints every placeholder icon; SrcAtop paints the colour only over
      // the icon's existing pixels.
      Android.Graphics.Color c = new Color(ContextCompat.GetColor(Activity, Resource.Color.AppAccentColor));
      var filter = new PorterDuffColorFilter(c, PorterDuff.Mode.SrcAtop);

      // The disabled icon is tinted but not kept in a field.
      m_placeHolderDisabledContainer.FindViewById<ImageView>(Resource.Id.ImagePanePlaceholderDisabledImg).SetColorFilter(filter);
      
      m_placeHolderCameraImg = m_placeHolderContainerTop.FindViewById<ImageView>(Resource.Id.ImagePanePlaceholderTopLeftImg);
      m_placeHolderCameraImg.SetColorFilter(filter);
      m_placeHolderSlideImg = m_placeHolderContainerTop.FindViewById<ImageView>(Resource.Id.ImagePanePlaceholderTopRightImg);
      m_placeHolderSlideImg?.SetColorFilter(filter);
      m_placeHolderGalleryImg = m_placeHolderContainerBottom.FindViewById<ImageView>(Resource.Id.ImagePanePlaceholderBottomLeftImg);
      m_placeHolderGalleryImg.SetColorFilter(filter);
      m_placeHolderScribbleImg = m_placeHolderContainerBottom.FindViewById<ImageView>(Resource.Id.ImagePanePlaceholderBottomRightImg);
      m_placeHolderScribbleImg.SetColorFilter(filter);
    }

    /// <summary>
    /// Labels are searched inside the row containers, so InitPlaceholders must have found those
    /// first; the texts come from LocStrings.
    /// </summary>
    private void InitPlaceholderLabels()
    {
      var disabledLabel = m_placeHolderDisabledContainer.FindViewById<TextView>(Resource.Id.ImagePanePlaceholderDisabledLabel);
      m_placeHolderCameraLabel = m_placeHolderContainerTop.FindViewById<TextView>(Resource.Id.ImagePanePlaceholderTopLeftLabel);
      m_placeHolderSlideLabel = m_placeHolderContainerTop.FindViewById<TextView>(Resource.Id.ImagePanePlaceholderTopRightLabel);
      m_placeHolderGalleryLabel = m_placeHolderContainerBottom.FindViewById<TextView>(Resource.Id.ImagePanePlaceholderBottomLeftLabel);
      m_placeHolderScribbleLabel = m_placeHolderContainerBottom.FindViewById<TextView>(Resource.Id.ImagePanePlaceholderBottomRightLabel);

      disabledLabel.Text = LocStrings.TextImagePlaceholderDisabled;
      m_placeHolderCameraLabel.Text = LocStrings.TextImagePlaceholderCameraEnabled;
      m_placeHolderGalleryLabel.Text = LocStrings.TextImagePlaceholderGalleryEnabled;
      m_placeHolderScribbleLabel.Text = LocStrings.TextImagePlaceholderScribbleEnabled;
      if (m_placeHolderSlideLabel != null)
      {
        m_placeHolderSlideLabel.Text = LocStrings.TextImagePlaceholderSlideEnabled;
      }
    }

    /// <summary>
    /// The order matters: containers are found first because labels and images are searched inside
    /// them, and the labels must exist before UpdateForConfiguration sets their visibility.
    /// </summary>
    private void InitPlaceholders(View inflatedView)
    {
      m_placeHolderDisabledContainer = inflatedView.FindViewById<LinearLayout>(Resource.Id.ImagePanePlaceholderDisabledContainer);
      m_placeHolderContainer = inflatedView.FindViewById<LinearLayout>(Resource.Id.ImagePanePlaceholderContainer);

      m_placeHolderContainerTop = m_placeHolderContainer.FindViewById<LinearLayout>(Resource.Id.ImagePanePlaceholderTopContainer);
      m_placeHolderContainerTopLeft = m_placeHolderContainerTop.FindViewById<LinearLayout>(Resource.Id.ImagePanePlaceholderTopLeftContainer);
      m_placeHolderContainerTopRight = m_placeHolderContainerTop.FindViewById<LinearLayout>(Resource.Id.ImagePanePlaceholderTopRightContainer);

      m_placeHolderContainerBottom = m_placeHolderContainer.FindViewById<LinearLayout>(Resource.Id.ImagePanePlaceholderBottomContainer);
      m_placeHolderContainerBottomLeft = m_placeHolderContainerBottom.FindViewById<LinearLayout>(Resource.Id.ImagePanePlaceholderBottomLeftContainer);
      m_placeHolderContainerBottomRight = m_placeHolderContainerBottom.FindViewById<LinearLayout>(Resource.Id.ImagePanePlaceholderBottomRightContainer);

      InitPlaceholderLabels();

      InitPlaceholderImageViews();
      
      // Applies the current configuration at creation; OnConfigurationChanged handles later
      // changes.
      UpdateForConfiguration(Resources.Configuration);

      if (m_placeHolderContainerTopRight != null)
      {
        m_placeHolderContainerTopRight.Click += PlaceHolderContainerTopRight_Click;
      }
      m_placeHolderContainerTopLeft.Click += PlaceHolderContainerTopLeft_Click;
      m_placeHolderContainerBottomLeft.Click += PlaceHolderContainerBottomLeft_Click;
      m_placeHolderContainerBottomRight.Click += PlaceHolderContainerBottomRight_Click;
    }

    private void InitFab(View inflatedView)
    {
      // Speed Dial content animator
      var speedDialContentContainer = inflatedView.FindViewById<ViewGroup>(Resource.Id.ImagePaneSpeedDialContent);
      m_speedDialAnimator = new SpeedDialAnimator(speedDialContentContainer);
      
      // FAB
      m_fab = inflatedView.FindViewById<ANFloatingActionButton>(Resource.Id.ImagePaneFab);
      // The button is given the speed-dial animator, linking the speed-dial content's animation to
      // the button.
      m_fab.SynchronisedMenuAnimator = m_speedDialAnimator;

      // Speed dial actions
      m_scribbleFab = inflatedView.FindViewById<View>(Resource.Id.ImagePaneScribbleFabContainer);
      // Each speed-dial entry is a container whose click raises a menu event.
      m_scribbleFab.Click += ScribbleFab_Click;

      m_deleteFab = inflatedView.FindViewById<View>(Resource.Id.ImagePaneDeleteFabContainer);
      m_deleteFab.Click += DeleteFab_Click;
    }

    /// <summary>
    /// Raised with this fragment as sender and new empty args, not with the native sender.
    /// </summary>
    private void DeleteFab_Click(object sender, EventArgs e)
    {
      MenuButtonDeleteContentTapped?.Invoke(this, new EventArgs());
    }

    private void ScribbleFab_Click(object sender, EventArgs e)
    {
      MenuButtonScribbleTapped?.Invoke(this, new EventArgs());
    }

    /// <summary>
    /// The bottom-right tile maps to scribble.
    /// </summary>
    private void PlaceHolderContainerBottomRight_Click(object sender, EventArgs e)
    {
      PlaceholderScribbleTapped?.Invoke(sender, e);
    }

    /// <summary>
    /// The bottom-left tile maps to gallery.
    /// </summary>
    private void PlaceHolderContainerBottomLeft_Click(object sender, EventArgs e)
    {
      PlaceholderGalleryTapped?.Invoke(sender, e);
    }

    /// <summary>
    /// The top-left tile maps to camera.
    /// </summary>
    private void PlaceHolderContainerTopLeft_Click(object sender, EventArgs e)
    {
      PlaceholderCameraTapped?.Invoke(sender, e);
    }

    /// <summary>
    /// The top-right tile maps to slide, and is only wired when that view exists.
    /// </summary>
    private void PlaceHolderContainerTopRight_Click(object sender, EventArgs e)
    {
      PlaceholderSlideTapped?.Invoke(sender, e);
    }

    /// <summary>
    /// Taps on the scribble view are reported with this fragment as sender.
    /// </summary>
    private void ScribbleView_Click(object sender, EventArgs e)
    {
      ScribbleViewTapped?.Invoke(this, new EventArgs());
    }
  }
}
