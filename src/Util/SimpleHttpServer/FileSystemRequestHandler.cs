using System;
using System.IO;

namespace AudioNote.Util.SimpleHttpServer
{
    /// <summary>
    /// An HTTP request handler that serves files from a directory hierarchy.
    /// </summary>
    internal class FileSystemRequestHandler : FileSystemRequestHandlerBase
    {
        private string documentRoot;

        public FileSystemRequestHandler(string pathPrefix, string documentRoot)
            : base(pathPrefix)
        {
            this.documentRoot = documentRoot;
        }

        /// <summary>
        /// Maps a URL to a filesystem path.
        /// </summary>
        /// <param name="relativeURLPath">Relative URL path</param>
        /// <returns>The filesystem path</returns>
        protected override string MapURLToFileSystemPath(string relativeURLPath)
        {
            // URL separators are converted to the platform separator before combining.
            string filesystemPath = relativeURLPath.Replace('/', Path.DirectorySeparatorChar);
            // If the mapped path is rooted, Path.Combine returns it unchanged and ignores
            // documentRoot. IsFileSystemPathAccessible is where the result is tested against
            // documentRoot.
            filesystemPath = Path.Combine(documentRoot, filesystemPath);
            return filesystemPath;
        }

        /// <summary>
        /// Determines whether a file system path is accessible.
        /// </summary>
        /// <param name="fileSystemPath">Path to check</param>
        /// <returns>True if the path is accessible; false if not</returns>
        protected override bool IsFileSystemPathAccessible(string fileSystemPath)
        {
            // Only paths under documentRoot are reported accessible.
            return IsFileSystemSubpath(documentRoot, fileSystemPath);
        }
    }
}
