/*
 * Mirrors an atom tree into an ini file through IniFile. Loading copies each section's key/value
 * pairs into atoms, then subscribes to the provider's Atom events. After that, an added or changed
 * atom with a set value is written as a key in its parent's section, and a removed atom deletes
 * that key. Atoms with three ancestors throw.
 */
namespace Valvavel.Core.Atoms
{
    using System;
    using System.IO;

    /// <summary>
    /// Contains an Atom provider for ini files.
    /// </summary>
    internal class IniFileAtomStorageProvider : FileAtomStorageProvider
    {
        /// <summary>
        /// Set by LoadAtoms and null before it; the handlers that use it are registered only after
        /// it is assigned.
        /// </summary>
        private IniFile _iniFile;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Valvavel.Core.Atoms.IniFileAtomStorageProvider"/> class.
        /// </summary>
        public IniFileAtomStorageProvider()
            : this(string.Empty)
        {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="T:Valvavel.Core.Atoms.IniFileAtomStorageProvider"/> class.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        public IniFileAtomStorageProvider(string fileName)
            : base(new Atom<object>(), fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }

            // An empty name, as from the parameterless constructor, skips loading, so nothing is
            // read and no handlers are attached until Open.
            if (!string.IsNullOrEmpty(fileName))
            {
                LoadAtoms(fileName);
            }
        }

        private static void CheckForbiddenNesting(IAtom atom)
        {
            // A key atom under a section under the root has Parent.Parent.Parent null and passes;
            // one level deeper that ancestor is the root and the call throws.
            if (atom == null || atom.Parent == null || atom.Parent.Parent == null || atom.Parent.Parent.Parent == null)
                return;

            throw new InvalidOperationException("TooManyNestedAtomsIniFileRestriction");
        }

        /// <inheritdoc/>
        public override void Open(string fileName, FileMode fileMode, FileAccess fileAccess)
        {
            // Only reloads atoms from the named file; no FileStream is opened and fileMode and
            // fileAccess go unused.
            LoadAtoms(fileName);
        }

        private void atom_AtomAdded(object sender, AtomEventArgs e)
        {
            WriteAtomToIniFile(e.Atom);
        }

        private void atom_AtomRemoved(object sender, AtomEventArgs e)
        {
            RemoveAtomFromIniFile(e.Atom);
        }

        private void atom_AtomValueChanged(object sender, AtomValueEventArgs e)
        {
            WriteAtomToIniFile((IAtom)sender);
        }

        private void LoadAtoms(string fileName)
        {
            _iniFile = new IniFile(fileName);
            // Detaching first stops a repeated load from subscribing the handlers twice and keeps
            // the filling below from reaching them.
            UnregisterEvents();

            foreach (string sectionName in _iniFile.SectionNames)
            {
                IAtom sectionAtom = Atom[sectionName].Parent;
                foreach (var key_value in _iniFile.GetSectionParameters(sectionName))
                {
                    sectionAtom[key_value.Key] = key_value.Value;
                }
            }

            RegisterEvents();
        }

        private void RegisterEvents()
        {
            Atom.AtomAdded += atom_AtomAdded;
            Atom.AtomRemoved += atom_AtomRemoved;
            Atom.AtomValueChanged += atom_AtomValueChanged;
        }

        private void UnregisterEvents()
        {
            Atom.AtomAdded -= atom_AtomAdded;
            Atom.AtomRemoved -= atom_AtomRemoved;
            Atom.AtomValueChanged -= atom_AtomValueChanged;
        }

        private void RemoveAtomFromIniFile(IAtom atom)
        {
            if (atom != null && atom.Parent != null)
            {
                CheckForbiddenNesting(atom);

                string section = atom.Parent.Key;

                // A null value makes WritePrivateProfileString delete the key from the parent's
                // section.
                _iniFile.WriteValue(section, atom.Key, null);
            }
        }

        private void WriteAtomToIniFile(IAtom atom)
        {
            if (atom != null && atom.Parent != null && atom.HasValue == ValueState.Set)
            {
                CheckForbiddenNesting(atom);
                _iniFile.WriteValue(atom.Parent.Key, atom.Key, (string)atom.Value);
            }
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            UnregisterEvents();
        }
    }
}
