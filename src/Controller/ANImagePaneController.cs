/*
 * Connects one image pane view to the active Section and keeps the pane's image, scribble and
 * placeholder in step with that section. Tap events raised by the view are raised again from this
 * controller, with the controller as sender, so listeners subscribe here rather than to the view.
 * Replacing the view or the section moves the event subscriptions from the old object to the new
 * one and then redraws through UpdateImage. Section property changes and Refresh also trigger that
 * redraw. The placeholder accepts taps only while it is shown (no image and no scribble) and also
 * enabled.
 */
using System;
using AudioNote.Model;
using AudioNote.Util;
namespace AudioNote.Controller
{
    internal class ANImagePaneController
    {
        #region Data Members
        private IImagePaneViewController m_imagePaneView;
        private Section m_activeImageSection;
        /// <summary>
        /// Kept so that a view attached later receives the same setting; combined with
        /// m_imagePlaceholderVisible to decide whether the placeholder accepts taps.
        /// </summary>
        private bool m_imagePlaceholderEnabled;
        /// <summary>
        /// Recomputed by UpdateImage; true only when the active section supplied neither an image
        /// set nor a scribble.
        /// </summary>
        private bool m_imagePlaceholderVisible;
        #endregion
        #region Public Members
        #region Events
        public event EventHandler PlaceholderCameraTapped;
        public event EventHandler PlaceholderSlideTapped;
        public event EventHandler PlaceholderGalleryTapped;
        public event EventHandler PlaceholderScribbleTapped;
        public event EventHandler MenuButtonScribbleTapped;
        public event EventHandler MenuButtonDeleteContentTapped;
        public event EventHandler ScribbleViewTapped;
        #endregion
        #region Properties
        public IImagePaneViewController ImagePaneView
        {
            get
            {
                return m_imagePaneView;
            }
            set
            {
                // Assigning the same view again does nothing, so handlers are never subscribed
                // twice to one view.
                if (m_imagePaneView != value)
                {
                    // Detaching from the old view first stops its taps from reaching this
                    // controller's listeners after the swap.
                    if (m_imagePaneView != null)
                    {
                        m_imagePaneView.PlaceholderCameraTapped -= imagePaneView_PlacholderCameraTapped;
                        m_imagePaneView.PlaceholderSlideTapped -= imagePaneView_PlacholderSlideTapped;
                        m_imagePaneView.PlaceholderGalleryTapped -= imagePaneView_PlacholderGalleryTapped;
                        m_imagePaneView.PlaceholderScribbleTapped -= imagePaneView_PlaceholderScribbleTapped;
                        m_imagePaneView.MenuButtonScribbleTapped -= imagePaneView_MenuButtonScribbleTapped;
                        m_imagePaneView.MenuButtonDeleteContentTapped -= imagePaneView_MenuButtonDeleteContentTapped;
                        m_imagePaneView.ScribbleViewTapped -= imagePaneView_ScribbleViewTapped;
                    }

                    m_imagePaneView = value;

                    if (m_imagePaneView != null)
                    {
                        m_imagePaneView.PlaceholderCameraTapped += imagePaneView_PlacholderCameraTapped;
                        m_imagePaneView.PlaceholderSlideTapped += imagePaneView_PlacholderSlideTapped;
                        m_imagePaneView.PlaceholderGalleryTapped += imagePaneView_PlacholderGalleryTapped;
                        m_imagePaneView.PlaceholderScribbleTapped += imagePaneView_PlaceholderScribbleTapped;
                        // Pushes the stored enabled flag into a newly attached view, since the
                        // flag may have been set while no view was present.
                        m_imagePaneView.UpdatePlaceholderContent(m_imagePlaceholderEnabled);
                        m_imagePaneView.MenuButtonScribbleTapped += imagePaneView_MenuButtonScribbleTapped;
                        m_imagePaneView.MenuButtonDeleteContentTapped += imagePaneView_MenuButtonDeleteContentTapped;
                        m_imagePaneView.ScribbleViewTapped += imagePaneView_ScribbleViewTapped;
                        UpdateImage();
                    }
                }
            }
        }

        public Section ActiveImageSection
        {
            get
            {
                return m_activeImageSection;
            }
            set
            {
                // Handlers move from the old section to the new one only when the section really
                // changes; setting null clears the pane and shows the placeholder.
                if (m_activeImageSection != value)
                {
                    if (m_activeImageSection != null)
                        RemoveSectionEventHandlers(m_activeImageSection);

                    m_activeImageSection = value;

                    if (m_activeImageSection != null)
                        AddSectionEventHandlers(m_activeImageSection);

                    UpdateImage();
                }
            }
        }

        public bool ImagePlaceholderEnabled
        {
            get
            {
                return m_imagePlaceholderEnabled;
            }
            set
            {
                if (m_imagePlaceholderEnabled != value)
                {
                    m_imagePlaceholderEnabled = value;
                    if (m_imagePaneView != null)
                    {
                        m_imagePaneView.UpdatePlaceholderContent(value);
                        // Interaction needs both flags, so enabling while an image is shown
                        // updates the placeholder content but leaves taps off until UpdateImage
                        // finds the section empty.
                        m_imagePaneView.SetPlaceholderInteractionEnabled(m_imagePlaceholderVisible && m_imagePlaceholderEnabled);
                    }
                }
            }
        }
        #endregion
        #region Constructors
        public ANImagePaneController()
        {
            m_imagePaneView = null;
            m_activeImageSection = null;
            m_imagePlaceholderEnabled = false;
            m_imagePlaceholderVisible = false;
        }
        #endregion
        #region Methods
        /// <summary>
        /// Forces the same redraw that a section change triggers, and does nothing while no view is
        /// attached.
        /// </summary>
        public void Refresh()
        {
            UpdateImage();
        }

        #endregion

        #endregion

        #region Protected Members
        protected virtual void OnPlaceholderTapped(EventArgs e)
        {
            if (PlaceholderCameraTapped != null)
                PlaceholderCameraTapped(this, e);
        }
        #endregion
        #region Private Members
        private void AddSectionEventHandlers(Section section)
        {
            section.PropertyChanged += new EventHandler<PropertyChangedEventArgs>(section_PropertyChanged);
        }
        private void RemoveSectionEventHandlers(Section section)
        {
            // A newly built delegate still removes the earlier subscription, because C# delegates
            // compare equal by target and method.
            section.PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(section_PropertyChanged);
        }
        private void section_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes are ignored, since only the image set and scribble affect
            // what the pane draws.
            if (Section.Tags.ImageSet.Equals(e.Tag) || Section.Tags.Scribble.Equals(e.Tag))
                UpdateImage();
        }

        /// <summary>
        /// Each view handler raises its event again with this controller as sender and new empty
        /// EventArgs, discarding the view's own arguments.
        /// </summary>
        private void imagePaneView_PlacholderCameraTapped(object sender, EventArgs e)
        {
            PlaceholderCameraTapped?.Invoke(this, new EventArgs());
        }

        private void imagePaneView_PlacholderSlideTapped(object sender, EventArgs e)
        {
            PlaceholderSlideTapped?.Invoke(this, new EventArgs());
        }
        private void imagePaneView_PlacholderGalleryTapped(object sender, EventArgs e)
        {
            PlaceholderGalleryTapped?.Invoke(this, new EventArgs());
        }

        private void imagePaneView_PlaceholderScribbleTapped(object sender, EventArgs e)
        {
            PlaceholderScribbleTapped?.Invoke(this, new EventArgs());
        }
        private void imagePaneView_MenuButtonDeleteContentTapped(object sender, EventArgs e)
        {
            MenuButtonDeleteContentTapped?.Invoke(this, new EventArgs());
        }

        private void imagePaneView_MenuButtonScribbleTapped(object sender, EventArgs e)
        {
            MenuButtonScribbleTapped?.Invoke(this, new EventArgs());
        }

        private void imagePaneView_ScribbleViewTapped(object sender, EventArgs e)
        {
            ScribbleViewTapped?.Invoke(this, new EventArgs());
        }

        private void UpdateImage()
        {
            // Returning here also leaves m_imagePlaceholderVisible at its last value until a view
            // is attached.
            if (m_imagePaneView == null)
                return;

            ImageSetBase imageSet = null;
            Scribble scribble = null;

            if (m_activeImageSection != null)
            {
                // HasImage and HasScribble are checked separately, so a section may yield an
                // image, a scribble, both or neither.
                if (m_activeImageSection.HasImage)
                    imageSet = m_activeImageSection.ImageSet;

                if (m_activeImageSection.HasScribble)
                    scribble = m_activeImageSection.Scribble;
            }

            m_imagePaneView.UpdateImage(imageSet, scribble);

            // Example: a section with an image and no scribble makes this false, so taps are
            // turned off below even when ImagePlaceholderEnabled is true. A null section makes it
            // true, and taps then follow ImagePlaceholderEnabled.
            m_imagePlaceholderVisible = (imageSet == null && scribble == null);
            m_imagePaneView.UpdatePlaceholderVisibility(m_imagePlaceholderVisible, true);
            m_imagePaneView.SetPlaceholderInteractionEnabled(m_imagePlaceholderVisible && m_imagePlaceholderEnabled);
        }
        #endregion
    }
}
