/*
 * Base for chunked stream copies reported as a progressive operation. Subclasses supply the input
 * and output streams, and DoCopy opens both and copies in 64 KiB chunks while updating Progress.
 * It then calls FinishCopy, closes both streams and raises Cancelled or Complete with the result
 * object given to the constructor. Start runs this on a thread pool thread and reports exceptions
 * as ErrorOccurred, whereas StartSync runs it on the calling thread.
 */
using System;
using System.IO;

using AudioNote.Util;

namespace AudioNote.Util
{
	abstract class CopyOperation : ProgressiveOperationBase
	{
		/// <summary>
		/// Zero copies to the end of the input. Otherwise it caps the input position where copying
		/// stops, not a count from the starting position: input at position 100 with Bytes 500
		/// copies positions 100 to 499.
		/// </summary>
		public long Bytes
		{
			set { this.bytes = value; }

			get { return this.bytes; }
		}
		
		public CopyOperation(object result)
		{
			this.result = result; // may be null

			this.cancelled = false;
		}
			
		public override void Start()
		{
			ThreadBase.QueueThreadPoolWorkItem(delegate(object state) 
			{
				try
				{
					this.cancelled = false;
					this.DoCopy();
				}
				catch (Exception ex)
				{
					this.OnErrorOccurred(new ExceptionEventArgs(ex));
					return;
				}
			});
		}
			
		/// <summary>
		/// Exceptions propagate to the caller here, and Complete or Cancelled is still raised on
		/// this thread; the return value is false only if the copy was cancelled.
		/// </summary>
		public override bool StartSync(out object result)
		{
			this.cancelled = false;
			this.lastCancelled = false;
			this.DoCopy();
			result = this.result;
			return !this.lastCancelled;
		}
			
		public override void Cancel()
		{
			// Only sets a flag that the loop checks before each chunk, so the copy stops at the
			// next chunk boundary and both streams are still closed.
			this.cancelled = true;
		}
		
		protected abstract Stream OpenInputStream();

		protected abstract Stream OpenOutputStream();

		protected virtual void CloseInputStream(Stream stream)
		{
			if (stream != null)
				stream.Close();
		}

		protected virtual void CloseOutputStream(Stream stream)
		{
			if (stream != null)
				stream.Close();
		}

		/// <summary>
		/// This function performs the actual IO and is where all the action is!
		/// </summary>
		protected virtual void DoCopy()
		{
			Stream inputStream = null, outputStream = null;

			try
			{
				inputStream = this.OpenInputStream();
				outputStream = this.OpenOutputStream();
				
				byte[] buffer = new byte[65536];

				long initialPos = inputStream.Position;
				long endPos = bytes == 0 ? inputStream.Length : Math.Min(inputStream.Length, bytes);

				while (inputStream.Position < endPos)
				{
					if (this.cancelled) break;
					
					// Reads no further than endPos, so the last chunk does not overshoot the Bytes
					// limit.
					int bytesRead = inputStream.Read(buffer, 0, (int)Math.Min(buffer.Length, endPos - inputStream.Position));

					outputStream.Write(buffer, 0, bytesRead);

					this.Progress = (float)(inputStream.Position - initialPos) / (inputStream.Length - initialPos);
				}

				// Runs after a cancelled copy too, before the streams are closed.
				this.FinishCopy();
			}
			finally
			{
				if (inputStream != null)
				{
					this.CloseInputStream(inputStream);
				}
				if (outputStream != null)
				{
					this.CloseOutputStream(outputStream);
				}
			}

			if (this.cancelled)
			{
				// lastCancelled keeps the outcome for StartSync once cancelled has been reset.
				this.lastCancelled = true;
				this.cancelled = false;
				this.OnCancelled(new EventArgs());
			}
			else
			{
				this.OnComplete(new OperationCompletedEventArgs(this.result));
			}
		}
		
		protected virtual void FinishCopy()
		{
		}
	
		private bool cancelled;
		private bool lastCancelled;
		private object result;
		private long bytes;
	}
}
