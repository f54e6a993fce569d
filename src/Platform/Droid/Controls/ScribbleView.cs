/*
 * Draws a scribble on an Android view and turns touch input either into pinch-zoom and pan of the
 * canvas or into drawing events for the ScribbleViewController. The controller owns the scribble,
 * the path renderers and the background slide; this view subscribes to its events, rebuilds the
 * grid bounds and the slide bitmap, and invalidates itself to redraw. Drawing applies
 * m_canvasMatrix, which holds the user's zoom and pan in pixels, and then m_pathTransformMatrix
 * before each renderer draws. Touches that are not part of a gesture are mapped through the
 * inverse canvas matrix before the controller sees them. Sizes given to shared code are in dp and
 * are converted to pixels here.
 */
using System;
using System.Drawing;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using AudioNote.Model;
using AudioNote.Platform.Droid.Util;
using AudioNote.Platform.Droid.View;
using AudioNote.View;
using Color = System.Drawing.Color;
using ADrawColor = Android.Graphics.Color;

using AudioNote.Controller;


namespace AudioNote.Platform.Droid.Controls
{
	internal class ScribbleView : Android.Views.View, AudioNote.Controls.IScribbleView
	{
		/// <summary>
		/// Width and Height hide the base pixel sizes and report dp, which the shared controller
		/// works in. WidthPx and HeightPx give the raw pixel values used for bitmaps and matrices.
		/// </summary>
		public int Width
		{
			get
			{
				return AndroidUtils.ConvertPxToDpInt (base.Width);
			}
		}

		public int Height
		{
			get
			{
				return AndroidUtils.ConvertPxToDpInt(base.Height);
			}
		}

		public int WidthPx
		{
			get
			{
				return base.Width;
			}
		}

		public int HeightPx
		{
			get
			{
				return base.Height;
			}
		}

		public AudioNote.Controller.ScribbleViewController Controller
		{
			get
			{
				return m_viewController;
			}
		}

		private const float ZOOM_SCALE_MAX = 10f;
		/// <summary>
		/// Zoom ceiling as a multiple of the view size. SetCanvasDrawingTransforms resets it to 10
		/// times the base scale, so a base scale of 2 lets content grow to just under 20 view
		/// widths.
		/// </summary>
		private float m_ZoomScaleMax = ZOOM_SCALE_MAX;

		private ScaleGestureDetector m_scaleGestureDetector;
		private PanGestureDetector m_panGestureDetector;

        /// <summary>
        /// Maps scribble content to screen pixels, including the user's pan and zoom. The inverse
        /// matrix is rebuilt from it on each touch that is not part of a gesture.
        /// </summary>
        private Matrix m_canvasMatrix = null;
		private Matrix m_canvasInverseMatrix = null;
        private Matrix m_pathTransformMatrix = null;
        private Paint m_pathPaint = null;
        /// <summary>
        /// Focus point from the previous scale callback, used to pan along with the pinch centre.
        /// </summary>
        private float m_lastFocusX = 0;
        private float m_lastFocusY = 0;
        private GridLineDrawable m_gridDrawable;

		/// <summary>
		/// Slide bitmap built at the view's pixel size. It is drawn from its full source rect into
		/// a destination rect derived from the controller's dp bounds.
		/// </summary>
		private Bitmap m_backgroundSlideBitmap;
		private Rect m_backgroundSlideSourceRect;
		private Rect m_backgroundSlideDestRect;

        private ScribbleViewController m_viewController;

		public ScribbleView(Context context, IAttributeSet attrs) : base (context, attrs)
		{
			Initialize ();
		}

		public ScribbleView(Context context, IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle)
		{
			Initialize ();
		}

		/// <summary>
		/// Detectors only see events while interaction is enabled, but drawing input still reaches
		/// the controller whenever no scale or pan is active. The return value tells Android
		/// whether to keep sending the rest of the touch sequence.
		/// </summary>
		public override bool OnTouchEvent(MotionEvent e)
		{
			if (m_viewController.UserInteractionEnabled)
			{
				m_scaleGestureDetector.OnTouchEvent(e);
				m_panGestureDetector.OnTouchEvent(e);
			}

			if (!m_scaleGestureDetector.IsInProgress && !m_panGestureDetector.PanInProgress)
			{
                // The inverse is recomputed here because pan and zoom change the canvas matrix
                // between touches. The event is transformed in place, so the controller and
                // base.OnTouchEvent both receive the mapped coordinates.
                m_canvasMatrix.Invert(m_canvasInverseMatrix);
				e.Transform (m_canvasInverseMatrix);

				// Only single-pointer input is treated as drawing; any extra finger clears the
				// path highlights instead.
				if (e.PointerCount == 1)
				{
					m_viewController.HandleOnePointerTouchEvents (new MotionInputEvent (e));
				}
				else
				{
					m_viewController.ClearPathHighlights ();
				}

				base.OnTouchEvent(e);
			}
			else
			{
				m_viewController.ClearPathHighlights ();
			}

			return (m_viewController.UserInteractionEnabled || m_viewController.UserEditingEnabled);
		}

		/// <summary>
		/// Pin-instrument paths get the pin renderer; every other instrument uses the default path
		/// renderer.
		/// </summary>
		public IAttributedPathRenderer CreateRenderer(AttributedPath item)
		{
			if (item.DrawingInstrument is PinScribbleInstrument)
			{
				return new AttributedPinRenderer(item);
			}

			return new AttributedPathRenderer (item);
		}

		/// <summary>
		/// Scales about the origin with no translation.
		/// </summary>
		public void SetScale(float scale)
		{
			SetCanvasDrawingTransforms(0, 0, scale, 0, 0);
		}

		/// <summary>
		/// Reset discards any user pan and zoom. The translations are converted from dp to px and
		/// applied in the order pre-translate, scale, post-translate. On a density-1 screen, with
		/// pre (-10,0), scale 2 and post (5,0), x=10 becomes 0, then 0, then 5.
		/// </summary>
		public void SetCanvasDrawingTransforms(float preTranslateX, float preTranslateY, float scale, float postTranslateX, float postTranslateY)
		{
            m_canvasMatrix.Reset();

			var preTX = AndroidUtils.ConvertDpToPx(preTranslateX);
			var preTY = AndroidUtils.ConvertDpToPx(preTranslateY);

			var postTX = AndroidUtils.ConvertDpToPx(postTranslateX);
			var postTY = AndroidUtils.ConvertDpToPx(postTranslateY);

            m_canvasMatrix.PostTranslate(preTX, preTY);
			m_canvasMatrix.PostScale(scale, scale);
            m_canvasMatrix.PostTranslate(postTX, postTY);

			m_ZoomScaleMax = ZOOM_SCALE_MAX * scale;
		}

		/// <summary>
		/// Same pattern with separate x and y scales. OnDraw applies this after the canvas matrix,
		/// so it places paths within the canvas space. It is not part of the inverse that
		/// OnTouchEvent applies.
		/// </summary>
		public void SetPathDrawingTransforms(float preTranslateX, float preTranslateY, float scaleX, float scaleY, float postTranslateX, float postTranslateY)
		{
			m_pathTransformMatrix.Reset();

			var preTX = AndroidUtils.ConvertDpToPx(preTranslateX);
			var preTY = AndroidUtils.ConvertDpToPx(preTranslateY);

			var postTX = AndroidUtils.ConvertDpToPx(postTranslateX);
			var postTY = AndroidUtils.ConvertDpToPx(postTranslateY);

			m_pathTransformMatrix.PostTranslate(preTX, preTY);
			m_pathTransformMatrix.PostScale(scaleX, scaleY);
			m_pathTransformMatrix.PostTranslate(postTX, postTY);
		}

        /// <summary>
        /// Save and Restore bracket both Concat calls so neither matrix stays on the canvas after
        /// this draw. The slide and grid use only the canvas matrix; paths also get the path
        /// transform.
        /// </summary>
        protected override void OnDraw(Canvas canvas)
        {
            canvas.Save();

            canvas.Concat(m_canvasMatrix);

			if (m_backgroundSlideBitmap != null)
			{
				canvas.DrawBitmap(m_backgroundSlideBitmap, m_backgroundSlideSourceRect, m_backgroundSlideDestRect, null);
			}

			if (m_viewController.GridLinesVisible)
			{
				m_gridDrawable.Draw(canvas);
			}

            canvas.Concat(m_pathTransformMatrix);

			if (m_viewController.Scribble != null)
			{
				// Renderers draw in the dictionary's enumeration order, and each value is cast to
				// IScribbleViewDrawable to draw.
				foreach (var kvPair in m_viewController.PathRenderers)
				{
					var drawable = (IScribbleViewDrawable)kvPair.Value;
					drawable.Draw (canvas);
				}
			}

  			canvas.Restore();
        }

		/// <summary>
		/// UpdateBackgroundSlide returns early while the view has a zero side, so the slide is
		/// built here on the first non-zero size. Later resizes reuse the existing bitmap. The
		/// controller is told the new size in dp.
		/// </summary>
		protected override void OnSizeChanged (int w, int h, int oldw, int oldh)
		{
            base.OnSizeChanged(w, h, oldw, oldh);

			if (oldw == 0 || oldh == 0)
			{
				UpdateBackgroundSlide ();
			}

			int widthDp = AndroidUtils.ConvertPxToDpInt(w);
			int heightDp = AndroidUtils.ConvertPxToDpInt(h);

			m_viewController.NotifySizeChanged(widthDp, heightDp);
		}

        /// <summary>
        /// Holds the view through a weak reference so the detector's listener does not keep it
        /// alive. Once the view is collected, the scale callbacks return true and the end callback
        /// does nothing.
        /// </summary>
        private class ScaleGestureDetectorDelegate : ScaleGestureDetector.SimpleOnScaleGestureListener
        {
            private System.WeakReference m_weakParent = null;

            public ScaleGestureDetectorDelegate(ScribbleView parent)
            {
                m_weakParent = new System.WeakReference(parent);
            }

            public override bool OnScale(ScaleGestureDetector detector)
            {
                ScribbleView parent = m_weakParent.Target as ScribbleView;

                if (parent == null)
                {
                    return true;
                }

                return parent.OnScale(detector);
            }

            public override bool OnScaleBegin(ScaleGestureDetector detector)
            {
                ScribbleView parent = m_weakParent.Target as ScribbleView;

                if (parent == null)
                {
                    return true;
                }

                return parent.OnScaleBegin(detector);
            }

            public override void OnScaleEnd(ScaleGestureDetector detector)
            {
                ScribbleView parent = m_weakParent.Target as ScribbleView;

                if (parent != null)
                {
                    parent.OnScaleEnd(detector);
                }
            }
        }

        /// <summary>
        /// The controller is created before the detectors are created or any touch arrives, because
        /// OnTouchEvent and OnDraw dereference it and the handlers below redraw on its events.
        /// </summary>
        private void Initialize()
        {
            m_canvasMatrix = new Matrix ();
			m_canvasInverseMatrix = new Matrix ();
			m_pathTransformMatrix = new Matrix ();

            m_pathPaint = new Paint(PaintFlags.AntiAlias);
            m_pathPaint.SetStyle(Paint.Style.Stroke);
            m_pathPaint.StrokeCap = Paint.Cap.Round;
            m_pathPaint.StrokeJoin = Paint.Join.Round;

            m_gridDrawable = new GridLineDrawable ();
            m_gridDrawable.Colour = ADrawColor.LightBlue;

            m_viewController = new ScribbleViewController(this, new ScribblePathBuilder());
            m_viewController.PathBuilder.PathChanged += PathBuilder_PathChanged;
            m_viewController.GridLinesVisibleChanged += ViewController_GridLinesVisibleChanged;
            m_viewController.GridLinesColourChanged += ViewController_GridLinesColourChanged;
            m_viewController.PathRenderers.ItemsAdded += PathRenderers_Changed;
            m_viewController.PathRenderers.ItemsRemoved += PathRenderers_Changed;
            m_viewController.PathRenderers.ItemsReplaced += PathRenderers_Changed;
			m_viewController.ScribbleOrSlideChanged += ViewController_ScribbleChanged;
            m_viewController.ScribbleSizeChanged += ViewController_ScribbleSizeChanged;
			m_viewController.BackgroundSlideBoundsChanged += ViewController_BackgroundSlideBoundsChanged;
			m_viewController.PathHighlightChanged += ViewController_EraserHighlightedPaths;

            m_scaleGestureDetector = new ScaleGestureDetector(Context, new ScaleGestureDetectorDelegate(this));
            m_panGestureDetector = new PanGestureDetector();

			m_panGestureDetector.PanChanged += PanGestureDetector_PanChanged;
			m_panGestureDetector.PanStarted += PanGestureDetector_PanStarted;
			m_panGestureDetector.PanFinished += PanGestureDetector_PanFinished;
        }

		private void ViewController_EraserHighlightedPaths(object sender, EventArgs e)
		{
			Invalidate ();
		}

		private void ViewController_BackgroundSlideBoundsChanged(object sender, EventArgs e)
		{
			UpdateBackgroundSlideDestRect ();
			Invalidate ();
		}

		private void ViewController_ScribbleSizeChanged(object sender, EventArgs e)
		{
			UpdateGridDimensions();
			UpdateBackgroundSlideDestRect ();
			Invalidate();
		}

		private void ViewController_ScribbleChanged(object sender, EventArgs e)
		{
			UpdateGridDimensions();
			UpdateBackgroundSlide ();
			Invalidate();
		}

		/// <summary>
		/// The old bitmap is recycled and disposed before being replaced. A slide that is not an
		/// ImageSet, or no slide, leaves the bitmap null, so OnDraw skips it. The source rect is
		/// only refreshed when a bitmap exists.
		/// </summary>
		private void UpdateBackgroundSlide()
		{
			if (WidthPx == 0 || HeightPx == 0)
			{
				return;
			}

			var imageSet = m_viewController.BackgroundSlide as ImageSet;
			m_backgroundSlideBitmap?.Recycle();
			m_backgroundSlideBitmap?.Dispose();
			m_backgroundSlideBitmap = imageSet?.GetNativeImage(new System.Drawing.Size (WidthPx, HeightPx));

			if (m_backgroundSlideBitmap != null)
			{
				m_backgroundSlideSourceRect = new Rect (0, 0, m_backgroundSlideBitmap.Width, m_backgroundSlideBitmap.Height);
				UpdateBackgroundSlideDestRect ();
			}
		}

		/// <summary>
		/// Grid bounds are the scribble size in pixels from the origin; with no scribble, the
		/// previous bounds stay.
		/// </summary>
		private void UpdateGridDimensions()
		{
			if (m_viewController.Scribble != null)
			{
				var size = m_viewController.ScribbleSize;
				int width = AndroidUtils.ConvertDpToPxInt (size.Width);
				int height = AndroidUtils.ConvertDpToPxInt (size.Height);
				m_gridDrawable.SetBounds (0, 0, width, height);
			}
		}

		/// <summary>
		/// Converts the controller's dp bounds to pixels for the slide's destination rect.
		/// </summary>
		private void UpdateBackgroundSlideDestRect()
		{
			var boundsDp = m_viewController.BackgroundSlideBounds;
			int left = AndroidUtils.ConvertDpToPxInt (boundsDp.Left);
			int top = AndroidUtils.ConvertDpToPxInt (boundsDp.Top);
			int right = AndroidUtils.ConvertDpToPxInt (boundsDp.Right);
			int bottom = AndroidUtils.ConvertDpToPxInt (boundsDp.Bottom);

			m_backgroundSlideDestRect = new Rect (left, top, right, bottom);
		}

        private void PathRenderers_Changed(object sender, AudioNote.Util.DictionaryChangedEventArgs<AttributedPath, IAttributedPathRenderer> e)
        {
			Invalidate ();
        }

        private void ViewController_GridLinesColourChanged(object sender, EventArgs e)
        {
            // Converts the ARGB value to an Android colour. Nothing is invalidated here, so the
            // new colour shows at the next redraw.
            m_gridDrawable.Colour = new ADrawColor(m_viewController.GridLineColour.ToArgb());
        }

        private void ViewController_GridLinesVisibleChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        private void PathBuilder_PathChanged(object sender, AudioNote.Util.ScribblePathEventArgs e)
        {
            Invalidate();
        }

		private void PanGestureDetector_PanFinished(object sender, EventArgs e)
		{
			m_viewController.NotifyPanEnd ();
		}

		private void PanGestureDetector_PanStarted(object sender, EventArgs e)
		{
			m_viewController.NotifyPanBegin ();
		}

		/// <summary>
		/// Pans are ignored while a pinch is in progress, because OnScale does its own translation
		/// from the focus movement.
		/// </summary>
		private void PanGestureDetector_PanChanged (object sender, PanGestureDetector.PanEventArgs e)
		{
			if (!m_scaleGestureDetector.IsInProgress)
			{
				float distanceX = e.DistanceX;
				float distanceY = e.DistanceY;

				CapTranslateToBounds(ref distanceX, ref distanceY);

				m_canvasMatrix.PostTranslate(distanceX, distanceY);
				Invalidate();
			}
		}

		/// <summary>
		/// Maps the scribble bounds through the current canvas matrix and clamps the move so no gap
		/// opens at an edge. For example, with Left at -50 and distanceX 80, the left edge would
		/// reach 30, so distanceX becomes 50 and the edge stops at 0. With a view 1000 wide, Right
		/// at 1100 and distanceX -150, distanceX becomes -100. Left and top are checked first.
		/// </summary>
		private void CapTranslateToBounds(ref float distanceX, ref float distanceY)
		{
			var bounds = NativeScribbleBounds();

			m_canvasMatrix.MapRect(bounds);

			if (bounds.Left + distanceX > 0)
			{
				distanceX = -bounds.Left;
			}
			else if (bounds.Right + distanceX < base.Width)
			{
				distanceX = base.Width - bounds.Right;
			}

			if (bounds.Top + distanceY > 0)
			{
				distanceY = -bounds.Top;
			}
			else if (bounds.Bottom + distanceY < base.Height)
			{
				distanceY = base.Height - bounds.Bottom;
			}
		}

		/// <summary>
		/// Scribble rectangle in pixels at the origin, before the canvas matrix is applied; the
		/// path transform is not included.
		/// </summary>
		private RectF NativeScribbleBounds()
		{
			var size = m_viewController.ScribbleSize;
			int width = AndroidUtils.ConvertDpToPxInt (size.Width);
			int height = AndroidUtils.ConvertDpToPxInt (size.Height);

			var bounds = new RectF (0, 0, width, height);
			return bounds;
		}

        /// <summary>
        /// Translating the focus to the origin, scaling, then translating back keeps the point
        /// under the fingers fixed. The scale is applied only if ScaleAllowed passes, but the focus
        /// movement since the last callback is always applied as a capped pan.
        /// </summary>
        private bool OnScale(ScaleGestureDetector detector)
        {
            Matrix transMatrix = new Matrix();

            transMatrix.PostTranslate(-detector.FocusX, -detector.FocusY);
            var scaleFactor = detector.ScaleFactor;
            transMatrix.PostScale(scaleFactor, scaleFactor);
            transMatrix.PostTranslate(detector.FocusX, detector.FocusY);

            if (ScaleAllowed(transMatrix))
            {
                m_canvasMatrix.PostConcat(transMatrix);
			}

			float distanceX = detector.FocusX - m_lastFocusX;
			float distanceY = detector.FocusY - m_lastFocusY;

			CapTranslateToBounds(ref distanceX, ref distanceY);

			m_canvasMatrix.PostTranslate(distanceX, distanceY);

			m_lastFocusX = detector.FocusX;
			m_lastFocusY = detector.FocusY;

			Invalidate ();

            return true;
        }

        /// <summary>
        /// Tests the scale on a copy of the canvas matrix. Scaled content must be at least the view
        /// size and below m_ZoomScaleMax view sizes on both axes. With a view 1000 px wide and a
        /// max of 10, a width of 9999 passes, while 10000 and 999 fail.
        /// </summary>
        private bool ScaleAllowed(Matrix transMatrix)
        {
            Matrix newMatrix = new Matrix(this.m_canvasMatrix);
            newMatrix.PostConcat(transMatrix);
            RectF newBounds = NativeScribbleBounds();
            newMatrix.MapRect(newBounds);

            float newWidth = newBounds.Width ();
            float newHeight = newBounds.Height ();

            if (newWidth >= base.Width && newWidth < (base.Width * m_ZoomScaleMax)
                && newHeight >= base.Height && newHeight < (base.Height * m_ZoomScaleMax))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Seeds the last focus so the first OnScale of a gesture adds no pan.
        /// </summary>
        private bool OnScaleBegin(ScaleGestureDetector detector)
        {
			m_viewController.NotifyScaleBegin ();
            m_lastFocusX = detector.FocusX;
            m_lastFocusY = detector.FocusY;
            return true;
        }

        private void OnScaleEnd(ScaleGestureDetector detector)
        {
			m_viewController.NotifyScaleEnd ();
        }

	}
}
