namespace TelveRix.Services.WebServer.Types
{
    using System.IO;
    using SylaNix.Types;

    /// <summary>
    /// This class is used to allow us to delete a temp file after we stop using a FileStream.
    /// </summary>
    public class DeletingFileStream : FileStream
    {
        /// <summary>
        /// Represents the _path.
        /// </summary>
        private string _path;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeletingFileStream"/> class.
        /// </summary>
        /// <param name="path"> The file path. </param>
        /// <param name="mode"> The file mode. </param>
        public DeletingFileStream(string path, FileMode mode)
            : base(path, mode)
        {
            this._path = path;
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        /// <param name="disposing"> Whether or not it is disposing. </param>
        protected override void Dispose(bool disposing)
        {
            // The base call closes the handle first, because a file still open in this process
            // could not be deleted.
            base.Dispose(disposing);
            // This runs whether disposing is true or false, so the file is also deleted on the
            // finalizer path.
            Utils.I.DeleteFileOrDir(this._path);
        }
    }
}
