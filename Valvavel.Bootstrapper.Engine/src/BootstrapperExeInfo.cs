using System;
using System.Diagnostics;
using System.IO;

namespace Valvavel.Bootstrapper.Engine
{
    /// <summary>
    /// Takes the bundle's source path once and splits it into file and directory name; nothing is
    /// recomputed if the file moves later.
    /// </summary>
    public class BootstrapperExeInfo
    {
        #region Fields

        private string _fullName;
        private string _fileName;
        private string _directoryName;
        private string _originalFileName;

        #endregion Fields

        #region Constructor

        public BootstrapperExeInfo(string bundleOriginalSource)
        {
            _fullName = bundleOriginalSource;
            _fileName = Path.GetFileName(_fullName);
            _directoryName = Path.GetDirectoryName(_fullName);
        }

        #endregion

        /// <summary>
        /// Gibt den Namen des bootstrapper exe an.
        /// </summary>
        /// <value>Der Name des bootstrapper exe</value>
        public string FileName
        {
            get { return _fileName; }
        }

        /// <summary>
        /// Gibt den Pfad zu dem Verzeichnis an, in dem die exe-Datei (Bootstrapper) ausgeführt wird
        /// </summary>
        /// <value>Der Verzeichnispfad.</value>
        public string DirectoryName
        {
            get { return _directoryName; }
        }

        /// <summary>
        /// Gibt den originalen bootstrapper exe Namen an.
        /// </summary>
        /// <value>Der Name der original bootstrapper exe</value>
        public string OriginalFileName
        {
            get
            {
                if (string.IsNullOrEmpty(_originalFileName))
                {
                    // Read lazily from the file's version resource and cached; an empty result is
                    // not cached, so it is read again on the next access.
                    _originalFileName = FileVersionInfo.GetVersionInfo(_fullName).OriginalFilename;
                }
                return _originalFileName;
            }
            set { _originalFileName = value; }
        }

        public bool IsRenamed
        {
            // Case-insensitive ordinal compare, so "Setup.exe" against "SETUP.EXE" counts as not
            // renamed; any other difference in the name counts as renamed.
            get { return string.Compare(FileName, OriginalFileName, StringComparison.OrdinalIgnoreCase) != 0; }
        }
    }
}
