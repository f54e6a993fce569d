/*
 * Abstract base for renderers that draw a source of known Size into an ImageSetBase; the
 * convenience overloads build a destination rectangle and pass it to the abstract Render or the
 * virtual RenderAsync.
 */
using System;
using System.Drawing;

namespace AudioNote.Util
{
    abstract class ImageRendererBase : IDisposable
    {
        public abstract Size Size { get; }

        public ImageSetBase Render(int width, int height, Color bgCol)
        {
            // Image and destination coincide, so the content fills the whole width by height
            // image.
            var r = new Rectangle(0, 0, width, height);
            return Render(r.Size, r, bgCol);
        }

        public virtual ImageSetBase Render(Size maxSize, bool scaleUp, Color bgCol)
        {
            var destRect = GraphicsUtils.FitRectangle(Size, maxSize, scaleUp);
            // The fitted size serves as both image size and destination at the origin, leaving no
            // border.
            return Render(destRect.Size, new Rectangle(Point.Empty, destRect.Size), bgCol);
        }

        public abstract ImageSetBase Render(Size imageSize, Rectangle destRect, Color bgCol);

        public abstract void Dispose();

        /// <summary>
        /// Check this before calling RenderAsync, whose base version throws NotSupportedException.
        /// </summary>
        public virtual bool SupportsRenderAsync
        {
            get { return false; }
        }

        public virtual void RenderAsync(Size imageSize, Rectangle destRect, Color bgCol, Action<ImageSetBase> completionHandler)
        {
            throw new NotSupportedException();
        }

        public void RenderAsync(int width, int height, Color bgCol, Action<ImageSetBase> completionHandler)
        {
            var r = new Rectangle(0, 0, width, height);
            RenderAsync(r.Size, r, bgCol, completionHandler);
        }
    }
}
