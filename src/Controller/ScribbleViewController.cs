/*
 * Sits between a scribble model, a view and a path builder, and keeps one renderer per path in
 * step with the model. SetScribbleAndSlide subscribes to the scribble's path and pin list changes
 * and builds the renderer dictionary. Path builder events add a renderer for a stroke in progress,
 * remove it on discard and add the finished path to the scribble. One-pointer touch input is
 * routed by the current instrument: a pen goes to the builder, a pin is placed on release, and an
 * eraser highlights on move and erases on release. UpdateScribbleScale runs on size and flag
 * changes and either rewrites path points or sets view transforms.
 */
using AudioNote.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using AudioNote.Util;
using AudioNote.Model;
using AudioNote.View;

namespace AudioNote.Controller
{
    class ScribbleViewController {

        public event EventHandler DrawingInstrumentChanged;
        public event EventHandler GridLinesVisibleChanged;
        public event EventHandler GridLinesColourChanged;
        public event EventHandler ScribbleOrSlideChanged;
        public event EventHandler ScribbleSizeChanged;
        public event EventHandler BackgroundSlideBoundsChanged;
        public event EventHandler PathHighlightChanged;

        /// <summary>
        /// Auto matches the view's aspect ratio only when the view is portrait, and RatioFit always
        /// does. FitX matches no branch in UpdateScribbleScale, so it leaves the size unadjusted.
        /// </summary>
        public enum ScaleTypes { Auto, RatioFit, FitX }

        private Scribble m_scribble;
        protected IScribbleView m_view;
        private IScribblePathBuilder m_pathBuilder;
        /// <summary>
        /// True only while UpdateScribbleScale runs. Scribble_SizeChanged checks it so that a size
        /// written during a recalculation does not start another one.
        /// </summary>
        private bool m_updatingScribbleScale;

        /// <summary>
        /// Set by any renderer's HighlightChanged. The eraser move handler reads and resets it so
        /// PathHighlightChanged fires at most once per move event.
        /// </summary>
        private bool m_pathHighlightedDuringEraseCycle;

        private ScribbleInstrument m_currentInstrument;
        /// <summary>
        /// The last pen chosen. It is kept while a pin or eraser is active, and
        /// PathBuilder_PathStarted clones it onto each new stroke.
        /// </summary>
        private PenScribbleInstrument m_currentPathDrawingInstrument;

        /// <summary>
        /// Keyed by path. Holds the scribble's paths and pins plus any stroke the builder has
        /// started but not finished.
        /// </summary>
        private ObservableOrderedDictionary<AttributedPath, IAttributedPathRenderer> m_pathRenderers;
        /// <summary>
        /// Renderers the eraser has highlighted, so ClearPathHighlights can switch them all off.
        /// </summary>
        private List<IAttributedPathRenderer> m_highlightedRenderers;

        private bool m_gridLinesVisible;
        private Color m_gridLineColour;

        private ImageSetBase m_backgroundSlideImageSet;
        /// <summary>
        /// Minimum space kept around the slide by CalculateSlideBounds: 50 normally, 0 when a slide
        /// is shown without a scribble.
        /// </summary>
        private int m_backgroundSlideMargin;
        private Rectangle m_backgroundSlideBounds;
        private Size m_scribbleSize;
        private bool m_disableFitEmptyScribbleToImage;

        private ScaleTypes m_scaleType;
        private bool m_fitSlideToView;
        private bool m_userEditingEnabled;
        private bool m_disableAspectRatioAdjustment;

        public ScaleTypes ScaleType {
            get {
                return m_scaleType;
            }
        }

        /// <summary>
        /// When true and a slide has an image, UpdateScribbleScale fits the slide bounds into the
        /// view with canvas transforms instead of a plain width scale.
        /// </summary>
        public bool FitSlideToView {
            get {
                return m_fitSlideToView;
            }
            set {
                if (m_fitSlideToView != value) {
                    m_fitSlideToView = value;
                    UpdateScribbleScale(m_view.Width, m_view.Height);
                }
            }
        }

        public bool DisableAspectRatioAdjustment {
            get {
                return m_disableAspectRatioAdjustment;
            }
            set {
                if (m_disableAspectRatioAdjustment == value) {
                    return;
                }
                m_disableAspectRatioAdjustment = value;
                UpdateScribbleScale(m_view.Width, m_view.Height);
            }
        }

        /// <summary>
        /// Decides whether resizing writes into the model. When true, the size, slide bounds and
        /// path points of the scribble are changed. When false, only view transforms and controller
        /// fields change, and the model stays as stored.
        /// </summary>
        public bool UserEditingEnabled {
            get {
                return m_userEditingEnabled;
            }
            set {
                if (m_userEditingEnabled == value) {
                    return;
                }
                m_userEditingEnabled = value;
                UpdateScribbleScale(m_view.Width, m_view.Height);
            }
        }

        public bool UserInteractionEnabled { get; set; }

        public ScribbleInstrument DrawingInstrument {
            get {
                return m_currentInstrument;
            }
            set {
                if (value == m_currentInstrument) {
                    return;
                }
                m_currentInstrument = value;

                // Only a pen replaces m_currentPathDrawingInstrument. Picking a pin or eraser
                // leaves the last pen ready for the next stroke.
                if (value is PenScribbleInstrument) {
                    m_currentPathDrawingInstrument = value as PenScribbleInstrument;
                }
                OnDrawingInstrumentChanged();
            }
        }

        public Scribble Scribble {
            get {
                return m_scribble;
            }
        }

        public bool GridLinesVisible {
            get {
                return m_gridLinesVisible;
            }
            set {
                if (value == m_gridLinesVisible) {
                    return;
                }
                m_gridLinesVisible = value;
                OnGridLinesVisibleChanged();
            }
        }

        public Color GridLineColour {
            get {
                return m_gridLineColour;
            }
            set {
                // Unlike GridLinesVisible, this raises its event even when the colour is
                // unchanged.
                m_gridLineColour = value;
                OnGridLinesColourChanged();
            }
        }

        public ImageSetBase BackgroundSlide {
            get {
                return m_backgroundSlideImageSet;
            }
        }

        public Rectangle BackgroundSlideBounds {
            get {
                return m_backgroundSlideBounds;
            }
            private set {
                if (m_backgroundSlideBounds == value) {
                    return;
                }
                // Goes through SetBackgroundSlideBounds with the event enabled, so the model is
                // updated only while editing is enabled.
                SetBackgroundSlideBounds(value, true);
            }
        }

        public Size ScribbleSize {
            get {
                return m_scribbleSize;
            }
            private set {
                if (m_scribbleSize == value) {
                    return;
                }
                m_scribbleSize = value;
                // When the model is written, ScribbleSizeChanged is left to Scribble_SizeChanged,
                // which handles the model's SizeChanged. Otherwise it is raised here directly.
                if (UserEditingEnabled && m_scribble != null) {
                    m_scribble.Size = value;
                }
                else {
                    OnScribbleSizeChanged();
                }
            }
        }

        public IScribblePathBuilder PathBuilder {
            get {
                return m_pathBuilder;
            }
        }

        public IObservableDictionary<AttributedPath, IAttributedPathRenderer> PathRenderers {
            get {
                return m_pathRenderers;
            }
        }

        public ScribbleViewController(IScribbleView view, IScribblePathBuilder pathBuilder) {
            if (view == null) {
                throw new ArgumentNullException("view");
            }
            if (pathBuilder == null) {
                throw new ArgumentNullException("pathBuilder");
            }

            // Initialise reads the view size and subscribes to the builder, so it must run after
            // both are stored.
            m_scaleType = ScaleTypes.Auto;
            
            m_view = view;
            m_pathBuilder = pathBuilder;
            m_fitSlideToView = false;
            Initialise();
        }

        /// <summary>
        /// Sets the scribble and background slide shown by this controller.
        /// </summary>
        /// <param name="scribble"></param>
        /// <param name="slide"></param>
        public void SetScribbleAndSlide(Scribble scribble, ImageSetBase slide) {
            // Passing the pair already shown is a no-op, so renderers are not rebuilt needlessly.
            if (scribble == m_scribble && slide == m_backgroundSlideImageSet) {
                return;
            }
            m_backgroundSlideImageSet = slide;

            // The old scribble's handlers are removed so its later changes no longer reach this
            // controller.
            if (m_scribble != null) {
                m_scribble.Paths.ListChanged -= Paths_ListChanged;
                m_scribble.Pins.ListChanged -= Paths_ListChanged;
                m_scribble.SizeChanged -= Scribble_SizeChanged;
            }

            // A slide with no scribble gets a blank scribble sized to the view, forced to RatioFit
            // with no margin. Every other case, including both arguments null, uses Auto with a 50
            // margin.
            if (scribble == null && slide != null) {
                scribble = new Scribble(new Size(m_view.Width, m_view.Height));
                m_scaleType = ScaleTypes.RatioFit;
                m_backgroundSlideMargin = 0;
                m_disableFitEmptyScribbleToImage = true;
            }
            else {
                m_scaleType = ScaleTypes.Auto;
                m_backgroundSlideMargin = 50;
                m_disableFitEmptyScribbleToImage = false;
            }

            //erase the existing renderers, to clear out any old cached values
            ClearPathRenerers();

            // ClearPathRenerers must run before m_scribble is replaced, because it walks the old
            // scribble's paths and pins. Transforms are reset so the new scribble starts
            // untransformed.
            ClearPathDrawingTransforms();
            m_scribble = scribble;
            if (m_scribble != null) {
                // Fields are set directly rather than through the setters, so no events fire and
                // nothing is written back to the model.
                m_scribbleSize = m_scribble.Size;
                m_backgroundSlideBounds = m_scribble.SlideBounds;
                m_scribble.Paths.ListChanged += new EventHandler<ListChangedEventArgs<AttributedPath>>(Paths_ListChanged);
                m_scribble.Pins.ListChanged += new EventHandler<ListChangedEventArgs<AttributedPath>>(Paths_ListChanged);
                m_scribble.SizeChanged += Scribble_SizeChanged;

                // Renderers for all paths and pins are gathered first and added to the observable
                // dictionary in one call.
                var renderersToAdd = new Dictionary<AttributedPath, IAttributedPathRenderer>(m_scribble.Paths.Count + m_scribble.Pins.Count);
                foreach (AttributedPath item in m_scribble.Paths)
                {
                    IAttributedPathRenderer renderer = CreateRenderer(item);
                    renderersToAdd.Add(item, renderer);
                }
                foreach (AttributedPath item in m_scribble.Pins)
                {
                    IAttributedPathRenderer renderer = CreateRenderer(item);
                    renderersToAdd.Add(item, renderer);
                }
                m_pathRenderers.Add(renderersToAdd);

                // A scribble with no stored slide bounds gets them computed from the slide and
                // scribble size, without raising BackgroundSlideBoundsChanged.
                if (m_backgroundSlideBounds.IsEmpty) {
                    SetBackgroundSlideBounds(CalculateSlideBounds(), false);
                }
                UpdateScribbleScale(m_view.Width, m_view.Height);
            }
            // Raised even when the resulting scribble is null.
            ScribbleOrSlideChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Each start and end of a scale or pan gesture, here and in the three methods below,
        /// discards any unfinished stroke so the gesture's touches do not become drawing.
        /// </summary>
        public void NotifyScaleBegin() {
            m_pathBuilder.DiscardUnfinishedPath();
        }

        public void NotifyScaleEnd() {
            m_pathBuilder.DiscardUnfinishedPath();
        }

        public void NotifyPanBegin() {
            m_pathBuilder.DiscardUnfinishedPath();
        }

        public void NotifyPanEnd() {
            m_pathBuilder.DiscardUnfinishedPath();
        }

        public void NotifySizeChanged(int width, int height) {
            UpdateScribbleScale(width, height);
        }

        public void HandleOnePointerTouchEvents(IMotionInputEvent inputEvent) {
            // All touch input is ignored unless editing is enabled.
            if (!UserEditingEnabled) {
                return;
            }
            
            // A stroke already in progress keeps receiving events even if the instrument changed
            // mid-stroke, so the builder can still finish or discard it.
            if (m_pathBuilder.PathInProgress || DrawingInstrument is PenScribbleInstrument) {
                m_pathBuilder.OnMotionInputEvent(inputEvent);
            } else if (DrawingInstrument is PinScribbleInstrument) {
                // A pin is placed only when the pointer is released, at the release location.
                if (inputEvent.Action == MotionInputEventAction.End) {
                    CreatePin(inputEvent.Location);
                }
            }
            else if (DrawingInstrument is EraserScribbleInstrument){
                if (inputEvent.Action == MotionInputEventAction.Move)
                {
                    // Both paths and pins are checked against the eraser circle, and the highlight
                    // event is raised once if any renderer changed.
                    HighlightPaths(inputEvent.Location, Scribble.Paths, m_pathRenderers);
                    HighlightPaths(inputEvent.Location, Scribble.Pins, m_pathRenderers);

                    if(m_pathHighlightedDuringEraseCycle){
                        PathHighlightChanged?.Invoke(this, new EventArgs());
                        m_pathHighlightedDuringEraseCycle = false;
                    }
                }
                else if (inputEvent.Action == MotionInputEventAction.End) {
                    // On release, every path or pin under the eraser circle is removed from the
                    // scribble.
                    ErasePaths(inputEvent.Location, Scribble.Paths, m_pathRenderers);
                    ErasePaths(inputEvent.Location, Scribble.Pins, m_pathRenderers);
                }
            }
        }

        public void ClearPathHighlights() {
            // Turns off each tracked highlight and raises PathHighlightChanged even if none were
            // set.
            foreach (var ren in m_highlightedRenderers) {
                ren.Highlight = false;
            }
            m_highlightedRenderers.Clear();
            PathHighlightChanged?.Invoke(this, new EventArgs());
        }

        public void SetScaleType(ScaleTypes scaleType, bool updateScribble) {
            if (m_scaleType == scaleType) {
                return;
            }
            m_scaleType = scaleType;
            // Passing false changes the type without recalculating. The next UpdateScribbleScale
            // call then uses it.
            if (updateScribble) {
                UpdateScribbleScale(m_view.Width, m_view.Height);
            }
        }

        /// <summary>
        /// Initialises the view element.
        /// </summary>
        private void Initialise() {
            // Both collections must exist before SetScribbleAndSlide, which removes and adds
            // renderers.
            m_pathRenderers = new ObservableOrderedDictionary<AttributedPath, IAttributedPathRenderer>();
            m_highlightedRenderers = new List<IAttributedPathRenderer>();
            SetScribbleAndSlide(new Scribble(new Size(m_view.Width, m_view.Height)), null);
            m_scribble.SlideBounds = new Rectangle();
            // Builder events are subscribed once, for the controller's lifetime.
            m_pathBuilder.PathStarted += PathBuilder_PathStarted;
            m_pathBuilder.PathDiscarded += PathBuilder_PathDiscarded;
            m_pathBuilder.PathFinished += PathBuilder_PathFinished;
        }

        /// <summary>
        /// Called when the path builder has started a new path.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void PathBuilder_PathStarted(object sender, ScribblePathEventArgs e) {
            // Each stroke gets its own clone of the pen, so later pen changes do not restyle it.
            // Its renderer is added at once so the stroke is drawn while in progress.
            e.Path.DrawingInstrument = m_currentPathDrawingInstrument.Clone() as PenScribbleInstrument;
            CreateAddRenderer(e.Path);
        }

        /// <summary>
        /// Called when the path builder has discarded an unfinished path.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void PathBuilder_PathDiscarded(object sender, ScribblePathEventArgs e) {
            // Only the renderer is removed, because a discarded stroke was never added to the
            // scribble.
            RemoveRenderer(e.Path);
        }

        /// <summary>
        /// Called when the path builder has finished an unfinished path.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void PathBuilder_PathFinished(object sender, ScribblePathEventArgs e) {
            // If the scribble reports this through Paths.ListChanged, CreateAddRenderer finds the
            // renderer made at PathStarted and skips it.
            Scribble.AddPath(e.Path);
        }

        
        /// <summary>
        /// Called when the scribble's paths or pins change.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void Paths_ListChanged(object sender, ListChangedEventArgs<AttributedPath> e) { 

            // Renderers follow inserts, removals and single replacements. Any other change type is
            // ignored.
            switch (e.ChangeType) {
                case ListChangeType.InsertedItems:
                    foreach (AttributedPath addedItem in e.NewItems) {
                        CreateAddRenderer(addedItem);
                    }
                    break;
                case ListChangeType.RemovedItems:
                    foreach (AttributedPath removedItem in e.OldItems) {
                        RemoveRenderer(removedItem);
                    }
                    break;
                case ListChangeType.ReplacedItem:
                    RemoveRenderer(e.OldItem);
                    CreateAddRenderer(e.NewItem);
                    break;
                default:
                    break;
            }
        }

        private void RemoveRenderer(AttributedPath item) {
            IAttributedPathRenderer renderer = m_pathRenderers[item];
            // The highlight handler is detached and the path cleared before disposal, so a
            // disposed renderer cannot set the erase flag.
            renderer.HighlightChanged -= Renderer_HighlightChanged;
            m_pathRenderers.Remove(item);
            renderer.Path = null;
            renderer.Dispose();
        }

        private void CreateAddRenderer(AttributedPath item) {
            // A path that already has a renderer, such as a just-finished stroke, is left alone.
            if (m_pathRenderers.ContainsKey(item)) {
                return;
            }
            IAttributedPathRenderer renderer = CreateRenderer(item);
            m_pathRenderers.Add(item, renderer);
        }

        private void Renderer_HighlightChanged(object sender, EventArgs e) {
            m_pathHighlightedDuringEraseCycle = true;
        }

        private IAttributedPathRenderer CreateRenderer(AttributedPath path) {
            IAttributedPathRenderer renderer = m_view.CreateRenderer(path);
            // Every renderer is created here, so each one feeds highlight changes into
            // m_pathHighlightedDuringEraseCycle.
            renderer.HighlightChanged += Renderer_HighlightChanged;
            return renderer;
        }

        private void CreatePin(PointF pointf) {
            
            // The pin copies the current pin instrument's settings, so setting its label does not
            // change the selected instrument.
            PinScribbleInstrument instructument = this.DrawingInstrument as PinScribbleInstrument;
            instructument = new PinScribbleInstrument(instructument);
            //Determine text
            int count = 0;
            // The label is one more than the highest numeric label among existing pins. Labels
            // that fail to convert are skipped by the catch. For example, pins "1", "3" and "A"
            // give "4", and no pins give "1".
            foreach (var item in Scribble.Pins) {
                try {
                    var pInst = item.DrawingInstrument as PinScribbleInstrument;
                    int value = Convert.ToInt32(pInst.Text);
                    if (value > count) {
                        count = value;
                    }
                }
                catch (Exception) { }
            }

            //Inc to get the ID for the pin label
            instructument.Text = Convert.ToString(++count);


            // A pin is a finished path with a single point at the touch location.
            AttributedPath path = new AttributedPath();
            path.DrawingInstrument = instructument;
            path.AddPoint(pointf);
            path.Finish();

            Scribble.AddPin(path);
        }

        private void ErasePaths(PointF eraserCentre, IList<AttributedPath> paths, IDictionary<AttributedPath, IAttributedPathRenderer> pathRenderers) {
            var eraserInstrument = DrawingInstrument as EraserScribbleInstrument;
            if (eraserInstrument == null) {
                return;
            }
            // The loop walks backwards because matching items are removed from this same list, and
            // a removal shifts only later indices. The eraser radius is half its Size, so size 20
            // gives radius 10.
            for (int i = paths.Count - 1; i >= 0; i--) {
                AttributedPath path = paths[i];
                IAttributedPathRenderer renderer = pathRenderers[path];
                if (renderer.IntersectsCircle(eraserCentre, eraserInstrument.Size / 2f)) {
                    // A reference comparison picks the matching removal method for pins or paths.
                    if(paths == Scribble.Pins) {
                        Scribble.RemovePin(path);
                    } else {
                        Scribble.RemovePath(path);
                    }
                }
            }
        }

        private void HighlightPaths(PointF eraserCentre, IList<AttributedPath> paths, IDictionary<AttributedPath, IAttributedPathRenderer> pathRenderers) {
            var eraserInstrument = DrawingInstrument as EraserScribbleInstrument;
            if (eraserInstrument == null) {
                return;
            }
            for (int i = paths.Count - 1; i >= 0; i--) {
                AttributedPath path = paths[i];
                IAttributedPathRenderer renderer = pathRenderers[path];
                // Each renderer's highlight is set to whether it touches the eraser circle. The
                // tracked list changes only when that state flips.
                bool intersects = renderer.IntersectsCircle(eraserCentre, eraserInstrument.Size / 2f);
                bool hl = renderer.Highlight;
                renderer.Highlight = intersects;
                if (intersects != hl) {
                    renderer.Highlight = intersects;
                    if (hl){// we turned off a highlight, so remove it from the collection
                        m_highlightedRenderers.Remove(renderer);
                    }
                    if (intersects){// we turned on a highlight, so add it to the collection
                        m_highlightedRenderers.Add(renderer);
                    }
                }
            }

        }

        private void OnDrawingInstrumentChanged() {
            DrawingInstrumentChanged?.Invoke(this, new EventArgs());
        }

        private void OnGridLinesVisibleChanged() {
            GridLinesVisibleChanged?.Invoke(this, new EventArgs());
        }

        private void OnGridLinesColourChanged()
        {
            GridLinesColourChanged?.Invoke(this, new EventArgs());
        }

        private void UpdateScribbleScale(int width, int height) {
            // Nothing happens without a scribble or with a non-positive view dimension.
            if (m_scribble == null || width <= 0 || height <= 0) {
                return;
            }
            m_updatingScribbleScale = true;
            bool isLandscape = width > height;
            bool hasSlide = BackgroundSlide != null && BackgroundSlide.HasImage;

            Size scribbleSize = m_scribble.Size;
            // An empty scribble size is taken from the slide image when a slide is shown in a
            // landscape view, and from the view otherwise.
            if (scribbleSize.IsEmpty && hasSlide && isLandscape) {
                Size imgDims = BackgroundSlide.Size;
                scribbleSize.Width = Math.Max(imgDims.Width, scribbleSize.Width);
                scribbleSize.Height = Math.Max(imgDims.Height, scribbleSize.Height);
            }
            else if (scribbleSize.IsEmpty) {
                scribbleSize.Width = width;
                scribbleSize.Height = height;
            }
            if (!DisableAspectRatioAdjustment) {
                // The size is grown so its aspect ratio matches the view's, and neither side ever
                // shrinks. For a 600x800 view the ratio is 1.333. A 1000x1000 scribble becomes
                // 1000x1333. A 1000x2000 scribble becomes round(2000/1.333)=1500 wide.
                if ((!isLandscape && ScaleType == ScaleTypes.Auto) || ScaleType == ScaleTypes.RatioFit) {// determine height to match width
                    float ratio = (float)height / (float)width;
                    int matchHeight = (int)Math.Round(scribbleSize.Width * ratio);
                    if (matchHeight > scribbleSize.Height) {// width determines height
                        scribbleSize.Height = matchHeight;
                    }
                    else if (matchHeight < scribbleSize.Height) {// height determines width
                        int matchWidth = (int)Math.Round(scribbleSize.Height / ratio);
                        if (matchWidth != scribbleSize.Width) {
                            scribbleSize.Width = matchWidth;
                        }
                    }
                }
            }

            Rectangle imgDims2 = CalculateSlideBounds(scribbleSize);
            // When a slide is shown and its bounds change, editing mode rewrites the points into
            // the new bounds. Otherwise a view transform maps old to new: subtract the old origin,
            // scale, then add the new origin. With old (50,50,400,300) and new (25,100,800,600),
            // point (250,200) maps to (200,150)*2+(25,100)=(425,400).
            if (hasSlide && imgDims2 != m_scribble.SlideBounds) {
                if (UserEditingEnabled) {
                    ClearPathDrawingTransforms();
                    AdjustScribbleForResizedSlide(imgDims2);
                }
                else {
                    float heightRatio = (float)imgDims2.Height / (float)m_scribble.SlideBounds.Height;
                    float widthRatio = (float)imgDims2.Width / (float)m_scribble.SlideBounds.Width;
                    m_view.SetPathDrawingTransforms(-m_scribble.SlideBounds.X, -m_scribble.SlideBounds.Y, widthRatio, heightRatio, imgDims2.X, imgDims2.Y);
                }
            }
            else if (!hasSlide && scribbleSize != m_scribble.Size) {
                if (UserEditingEnabled) {
                    ClearPathDrawingTransforms();
                    CentreScribble(scribbleSize);
                }
                else {
                    float offsetX = scribbleSize.Width > m_scribble.Size.Width ? (scribbleSize.Width - m_scribble.Size.Width) / 2f : 0;
                    float offsetY = scribbleSize.Height > m_scribble.Size.Height ? (scribbleSize.Height - m_scribble.Size.Height) / 2f : 0;
                    m_view.SetPathDrawingTransforms(0, 0, 1, 1, offsetX, offsetY);
                }
            }
            else {
                ClearPathDrawingTransforms();
            }

            // These setters run after the point rewrites, because AdjustPathForResizedSlide and
            // AdjustPathForResizedScribble read the model's old SlideBounds and Size.
            BackgroundSlideBounds = imgDims2;
            ScribbleSize = scribbleSize;
            // The slide origin is moved to 0,0 and scaled by the smaller view-to-slide ratio so
            // the whole slide fits. It is then offset by FitRectangle's position. A 1000x500 view
            // and a 400x300 slide give scale min(2.5,1.667)=1.667.
            if (m_fitSlideToView && hasSlide) {
                Rectangle slideBounds = BackgroundSlideBounds;
                Rectangle scaled = GraphicsUtils.FitRectangle(slideBounds.Size, new Size(width, height));
                float scale = Math.Min((float)width / slideBounds.Width, (float)height / slideBounds.Height);
                float preTranslateX = -slideBounds.X;
                float preTranslateY = -slideBounds.Y;
                float translateX = scaled.X;
                float translateY = scaled.Y;
                m_view.SetCanvasDrawingTransforms(preTranslateX, preTranslateY, scale, translateX, translateY);

            }
            else {
                // Otherwise the scribble width fills the view width. A 500-wide view and a
                // 1000-wide scribble give scale 0.5.
                float scale = (float)width / scribbleSize.Width;
                m_view.SetScale(scale);
            }
            m_updatingScribbleScale = false;
        }

        private void ClearPathDrawingTransforms() {
            // Identity transform: no pre-translate, unit scale, no offset.
            m_view.SetPathDrawingTransforms(0, 0, 1, 1, 0, 0);
        }

        /// <summary>
        /// Adjusts the Scribble paths to be positioned in relation to a new slide image size. For example,
        /// if the slide shape changes from landscape to portrait.
        /// </summary>
        /// <param name="newImgDims">The new img dims.</param>
        private void AdjustScribbleForResizedSlide(Rectangle newImgDims) {
            // One task runs per path and per pin, and WaitAll blocks so every point is moved
            // before UpdateScribbleScale stores the new bounds. Both locals in each iteration
            // refer to the same path.
            List<Task> tasks = new List<Task>();
            for (int i = 0; i < m_scribble.Paths.Count; i++) {
                // Because we are changing the objects we are working with, we need to have a reference stored for when
                // the thread queue is ran, because the object references will have changed by then, and result in an error
                AttributedPath sourcePath = m_scribble.Paths[i];
                AttributedPath modifyPath = m_scribble.Paths[i];
                
                var task = RunTask(() => AdjustPathForResizedSlide(newImgDims, sourcePath, modifyPath));
                tasks.Add(task);

            }
            for (int i = 0; i < m_scribble.Pins.Count; i++)
            {
                
                AttributedPath sourcePath = m_scribble.Pins[i];
                AttributedPath modifyPath = m_scribble.Pins[i];

                var task = RunTask(() => AdjustPathForResizedSlide(newImgDims, sourcePath, modifyPath));
                tasks.Add(task);
            }
            Task.WaitAll(tasks.ToArray());
        }

        private void AdjustPathForResizedSlide(Rectangle newImgDims, AttributedPath sourcePath, AttributedPath modifyPath) {
            IObservableList<PointF> controlPoints = sourcePath.ControlPoints;
            IObservableList<PointF> oldControlPoints = modifyPath.ControlPoints;
            Rectangle oldImgDims = m_scribble.SlideBounds;
            List<PointF> newPoints = new List<PointF>(oldControlPoints.Count);
            // Each point keeps its relative position inside the slide. With old (50,50,400,300)
            // and new (100,0,200,600), point (250,200) gives y=(150/300)*600+0=300 and
            // x=(200/400)*200+100=200.
            for (int i = 0; i < controlPoints.Count; i++) {
                PointF pt = controlPoints[i];
                float yDif = pt.Y - oldImgDims.Top;
                float yRat = (yDif / oldImgDims.Height);
                float newYPos = yRat * newImgDims.Height;
                pt.Y = newYPos + newImgDims.Top;

                float xDif = pt.X - oldImgDims.Left;
                float xRat = xDif / oldImgDims.Width;
                float newXPos = xRat * newImgDims.Width;
                pt.X = newXPos + newImgDims.Left;
                newPoints.Add(pt);
            }
            // The point list is replaced as a whole, after all points are computed.
            oldControlPoints.Clear();
            oldControlPoints.InsertRange(0, newPoints);
        }

        /// <summary>
        /// Re-centres the scribble when a resize occurs. For example,
        /// if the size changes from portrait to landscape because the screen rotating.
        /// </summary>
        /// <param name="newSize">The new scribble dims.</param>
        private void CentreScribble(Size newSize) {
            // Same task fan-out as AdjustScribbleForResizedSlide, but each path is shifted rather
            // than rescaled.
            List<Task> tasks = new List<Task>();
            for (int i = 0; i < m_scribble.Paths.Count; i++){
                // Because we are changing the objects we are working with, we need to have a reference stored for when
                // the thread queue is ran, because the object references will have changed by then, and result in an error
                AttributedPath sourcePath = m_scribble.Paths[i];
                AttributedPath modifyPath = m_scribble.Paths[i];

                var task = RunTask(() => AdjustPathForResizedScribble(newSize, sourcePath, modifyPath));
                tasks.Add(task);
            }
            for (int i = 0; i < m_scribble.Pins.Count; i++)
            {
                // Because we are changing the objects we are working with, we need to have a reference stored for when
                // the thread queue is ran, because the object references will have changed by then, and result in an error
                AttributedPath sourcePath = m_scribble.Pins[i];
                AttributedPath modifyPath = m_scribble.Pins[i];

                var task = RunTask(() => AdjustPathForResizedScribble(newSize, sourcePath, modifyPath));
                tasks.Add(task);
            }
            Task.WaitAll(tasks.ToArray());
        }

        private void AdjustPathForResizedScribble(Size newSize, AttributedPath sourcePath, AttributedPath modifyPath) {
            IObservableList<PointF> controlPoints = sourcePath.ControlPoints;
            IObservableList<PointF> oldControlPoints = modifyPath.ControlPoints;
            var newPoints = new List<PointF>(oldControlPoints.Count);
            // The offset is half the size difference and is negative when shrinking. Going from
            // 800x600 to 1000x600 moves every point 100 right and 0 down.
            float xOff = (newSize.Width - m_scribble.Size.Width) / 2f;
            float yOff = (newSize.Height - m_scribble.Size.Height) / 2f;
            for (int i = 0; i < controlPoints.Count; i++) {
                PointF pt = controlPoints[i];
                pt.X = pt.X + xOff;
                pt.Y = pt.Y + yOff;
                newPoints.Add(pt);
            }
            oldControlPoints.Clear();
            oldControlPoints.InsertRange(0, newPoints);   
        }

        private Task RunTask(Action action) {
            // The explicit default scheduler sends the work to the thread pool whatever
            // TaskScheduler.Current is.
            return Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
        }

        private void OnScribbleSizeChanged() {
            ScribbleSizeChanged?.Invoke(this, new EventArgs());
        }

        private void Scribble_SizeChanged(object sender, EventArgs e) {
            // The size is recalculated only for changes made outside UpdateScribbleScale.
            // ScribbleSizeChanged is raised either way.
            if (!m_updatingScribbleScale) {
                UpdateScribbleScale(m_view.Width, m_view.Height);
            }
            OnScribbleSizeChanged();
        }

        private Rectangle CalculateSlideBounds() {
            
            if (Scribble != null) {
                // Uses the controller's ScribbleSize, which can differ from the model's size when
                // editing is disabled.
                return CalculateSlideBounds(ScribbleSize);
            }
            else {
                return new Rectangle();
            }
        }

        private Rectangle CalculateSlideBounds(Size scribbleSize) {
            // An empty rectangle means no slide area: no image, or an empty scribble size.
            if (BackgroundSlide == null || !BackgroundSlide.HasImage || scribbleSize.IsEmpty) {
                return new Rectangle();
            }
            float slideWidth = BackgroundSlide.Size.Width;
            float slideHeight = BackgroundSlide.Size.Height;
            float scribbleToImageBaseWidth = 0;
            float scribbleToImageBaseHeight = 0;
            // A non-empty scribble keeps at least its current slide offset as margin on each side,
            // so existing drawing keeps its space around the slide.
            if (!Scribble.IsEmpty) {
                scribbleToImageBaseWidth = m_scribble.SlideBounds.X * 2;
                scribbleToImageBaseHeight = m_scribble.SlideBounds.Y * 2;
            }

            float scaledBaseWidth = Math.Max(scribbleToImageBaseWidth, m_backgroundSlideMargin);
            float scaledBaseHeight = Math.Max(scribbleToImageBaseHeight, m_backgroundSlideMargin);

            // The slide is scaled to fill the width less the margin, then reduced if its height
            // would not fit, and centred. A 1000x800 scribble with a 400x300 slide and margin 50
            // gives scale 950/400=2.375. That yields 950x712 (712.5 rounds to even) at left 25,
            // top 44.
            float scale = (scribbleSize.Width - scaledBaseWidth) / slideWidth;
            if (slideHeight * scale > scribbleSize.Height - scaledBaseHeight) {
                scale = (scribbleSize.Height - scaledBaseHeight) / slideHeight;
            }

            int scaledWidth = (int)Math.Round(slideWidth * scale);
            int scaledHeight = (int)Math.Round(slideHeight * scale);
            int left = (scribbleSize.Width - scaledWidth) / 2;
            int top = (scribbleSize.Height - scaledHeight) / 2;
            Rectangle slideBounds = new Rectangle(left, top, scaledWidth, scaledHeight);
            return slideBounds;
        }

        private void SetBackgroundSlideBounds(Rectangle value, bool triggerEvent) {
            m_backgroundSlideBounds = value;

            // The model keeps slide bounds only while editing is enabled. When called from
            // SetScribbleAndSlide, triggerEvent false keeps the change silent.
            if (UserEditingEnabled && m_scribble != null) {
                m_scribble.SlideBounds = value;
            }
            if (triggerEvent) {
                BackgroundSlideBoundsChanged?.Invoke(this, new EventArgs());
            }
        }

        private void ClearPathRenerers() {
            if (m_scribble == null) {
                return;
            }
            // Walks the current scribble's lists, so it must run before m_scribble is replaced.
            foreach (AttributedPath item in m_scribble.Paths) {
                RemoveRenderer(item);
            }
            foreach (AttributedPath item in m_scribble.Pins) {
                RemoveRenderer(item);
            }
        }
    }
}
