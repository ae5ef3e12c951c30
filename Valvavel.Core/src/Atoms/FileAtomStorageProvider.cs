namespace Valvavel.Core.Atoms
{
    using System.IO;

    /// <summary>
    /// Contains an Atom provider for files.
    /// </summary>
    internal abstract class FileAtomStorageProvider : AtomStorageProvider, IFileAtomStorageProvider
    {
        private string _fileName;
        private FileStream _fileStream;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Valvavel.Core.Atoms.FileAtomStorageProvider"/> class.
        /// </summary>
        /// <param name="atom">The atom.</param>
        /// <param name="fileName">Name of the file.</param>
        protected FileAtomStorageProvider(IAtom atom, string fileName)
            : base(atom)
        {
            _fileName = fileName;
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // Closing the stream is all disposal does; the disposing flag is not looked at, so
            // this runs the same from Dispose and from a finalizer.
            Close();
        }

        #region IFileAtomStorageProvider Members

        /// <inheritdoc/>
        public string FileName
        {
            get { return _fileName; }
        }

        /// <summary>
        /// Gets or sets the file stream.
        /// </summary>
        protected FileStream FileStream
        {
            get { return _fileStream; }
            set { _fileStream = value; }
        }

        /// <inheritdoc/>
        public override void Close()
        {
            // Close may be called repeatedly: after the first call the stream is null and later
            // calls do nothing.
            if (FileStream != null)
            {
                FileStream.Close();
                FileStream.Dispose();
                // Clearing the field lets the parameterless Open reopen the file after a Close.
                FileStream = null;
            }
        }

        /// <inheritdoc/>
        public override void Open()
        {
            // Does nothing while a stream is already open, so repeated calls keep the current
            // handle instead of leaking a second one.
            if (_fileStream == null)
            {
                Open(FileName);
            }
        }

        /// <inheritdoc/>
        public void Open(string fileName)
        {
            Open(fileName, FileMode.OpenOrCreate);
        }

        /// <inheritdoc/>
        public void Open(string fileName, FileMode fileMode)
        {
            Open(fileName, fileMode, FileAccess.ReadWrite);
        }

        /// <inheritdoc/>
        public virtual void Open(string fileName, FileMode fileMode, FileAccess fileAccess)
        {
            // The stored file name is replaced before File.Open runs, so FileName reports the new
            // path even if opening it throws.
            _fileName = fileName;
            FileStream = File.Open(_fileName, fileMode, fileAccess);
        }
        #endregion
    }
}
