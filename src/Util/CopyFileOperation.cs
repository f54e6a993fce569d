/*
 * Copies one file to another path with CopyOperation's chunked loop, opening the source for
 * reading while others may still write it, and creating or truncating the destination.
 */
using System.IO;

namespace AudioNote.Util
{
	class CopyFileOperation : CopyOperation
	{
		public CopyFileOperation(string inputFileName, string outputFileName) :
		this(inputFileName, outputFileName, null)
		{
		}

		public CopyFileOperation(string inputFileName, string outputFileName, object result) : base(result)
		{
			this.inputFileName = inputFileName;
			this.outputFileName = outputFileName;
		}
		
		protected override Stream OpenInputStream()
		{
			// NOTE: FileShare.Write is necessary so the user can copy a file that is currently being recorded
			return new FileStream(this.inputFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		}
		
		protected override Stream OpenOutputStream()
		{			
			// FileMode.Create truncates an existing destination, and FileShare.Read lets other
			// readers open it during the copy.
			return new FileStream(this.outputFileName, FileMode.Create, FileAccess.Write, FileShare.Read);
		}

		private string inputFileName;
		private string outputFileName;
	}
}
