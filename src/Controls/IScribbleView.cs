namespace AudioNote.Controls
{
	using AudioNote.Model;
	using AudioNote.View;

	/// <summary>
	/// A common interface for a class that can display a scribble image.
	/// </summary>
	internal interface IScribbleView
	{
		/// <summary>
		/// Gets the controller associated with this view.
		/// </summary>
		AudioNote.Controller.ScribbleViewController Controller { get; }
		/// <summary>
		/// Gets the width of the drawing area in pixel values.
		/// </summary>
		int Width { get; }
		/// <summary>
		/// Gets the height of the drawing area in pixel values.
		/// </summary>
		int Height { get; }
		/// <summary>
		/// Factory method that creates a renderer object for a path.
		/// </summary>
		/// <param name="item">The path to draw.</param>
		/// <returns>A new instance of a renderer.</returns>
		IAttributedPathRenderer CreateRenderer(AttributedPath item);
		/// <summary>
		/// Sets the view's scale factor.
		/// </summary>
		/// <param name="scale">The scale factor.</param>
		void SetScale(float scale);
		/// <summary>
		/// Sets the view's canvas drawing transforms.
		/// </summary>
		/// <param name="preTranslateX">x translate applied before drawing the background paths.</param>
		/// <param name="preTranslateY">y translate applied before drawing the background paths.</param>
		/// <param name="scale">Scale that is applied to the foreground and background.</param>
		/// <param name="postTranslateX">x translate applied before drawing the foreground paths.</param>
		/// <param name="postTranslateY">y translate applied before drawing the foreground paths.</param>
		void SetCanvasDrawingTransforms(float preTranslateX, float preTranslateY, float scale,
			float postTranslateX, float postTranslateY);
		/// <summary>
		/// Sets the rendering transforms.
		/// </summary>
		/// <param name="preTranslateX">x translate applied before drawing the background paths.</param>
		/// <param name="preTranslateY">y translate applied before drawing the background paths.</param>
		/// <param name="scaleX">Scale that is applied to the background and foreground in the x axis.</param>
		/// <param name="scaleY">Scale that is applied to the background and foreground in the y axis.</param>
		/// <param name="postTranslateX">x translate applied before drawing the foreground paths.</param>
		/// <param name="postTranslateY">y translate applied before drawing the foreground paths.</param>
		void SetPathDrawingTransforms(float preTranslateX, float preTranslateY, float scaleX, float scaleY,
			float postTranslateX, float postTranslateY);
	}
}
