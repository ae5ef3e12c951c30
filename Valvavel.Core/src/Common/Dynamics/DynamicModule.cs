using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;

namespace Valvavel.Core.Common.Dynamics
{
    /// <summary>
    /// Represents a container around a dynamic assembly and module.
    /// </summary>
    public class DynamicModule : IDynamicModule, IDisposable
    {
        #region Constants

        /// <summary>
        /// Defines the default module name used when loaded from reflection interface.
        /// </summary>
        private const string DefaultModuleName = "DynamicModule";
        private const string DefaultModuleExt = ".dll";
        private const string DefaultModuleFileName = "DynamicModule.dll";

        #endregion

        #region Variables

        private readonly string _module;
        private readonly string _path;
        private readonly bool _info;
        private readonly AssemblyBuilder _assemblyBuilder;
        private ModuleBuilder _moduleBuilder;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicModule"/> class.
        /// </summary>
        public DynamicModule()
            : this(DefaultModuleName, null, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicModule"/> class.
        /// </summary>
        /// <param name="name">The name of the module.</param>
        /// <param name="filename">The file name of the assembly.</param>
        /// <param name="symbols">Value indicating if debug info should be constructed.</param>
        public DynamicModule(string name, string filename, bool symbols)
        {
            // Only whether filename is null matters; its value is never used, and the path is
            // built from name in the temp folder instead.
            if (filename != null)
            {
                _path = Path.Combine(Path.GetTempPath(), name);
                // A name with no extension gets ".dll"; one that already has an extension keeps
                // it.
                if (!Path.HasExtension(_path))
                    _path = Path.ChangeExtension(_path, DefaultModuleExt);
            }
            _info = symbols;
            _module = name;

            // Setup the information needed to create a new Assembly
            AssemblyName identity = new AssemblyName { Version = new Version(1, 0, 0, 0), Name = _module };

            // Create an new Assembly with the given name
            if (_path != null)
                _assemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(identity,
                                                                                 AssemblyBuilderAccess.RunAndSave, Path.GetDirectoryName(_path));
            else
                _assemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(identity, AssemblyBuilderAccess.Run);
        }

        #endregion

        #region DynamicModule() dtor

        /// <summary>
        /// Finalizes an instance of the <see cref="DynamicModule"/> class.
        /// </summary>
        ~DynamicModule()
        {
            // Dispose(false) runs from the finalizer, so overrides must not touch other managed
            // objects when disposing is false.
            Dispose(false);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Call back occuring when the object is about to dispose.
        /// </summary>
        public void Dispose()
        {
            // Call to clean up resources
            Dispose(true);

            // Suppress finalization of this very disposed instance.
            GC.SuppressFinalize(this);
        }

        #endregion

        #region IDynamicModule Members

        /// <summary>
        /// Gets the assembly of this module container.
        /// </summary>
        public Assembly Assembly
        {
            get { return _assemblyBuilder; }
        }

        /// <summary>
        /// Gets a reference to the actual module builder.
        /// </summary>
        public ModuleBuilder Builder
        {
            // The module is defined on first access, so the name and file name are fixed by the
            // constructor; this lazy creation has no locking.
            get
            {
                // Create the Module on demand.
                if (_moduleBuilder == null)
                    if (_path != null)
                        _moduleBuilder = _assemblyBuilder.DefineDynamicModule(_module, Path.GetFileName(_path), _info);
                    else
                        _moduleBuilder = _assemblyBuilder.DefineDynamicModule(_module);

                return _moduleBuilder;
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Save the transient assemby on disk.
        /// </summary>
        protected void Save()
        {
            // Saves only when a path was set, since a Run-only assembly cannot be saved, and it is
            // saved under the file name into the folder given when it was defined.
            if (_path != null)
                _assemblyBuilder.Save(Path.GetFileName(_path));
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // if disposing is false, only free unmanaged resources.
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets a static readonly instance of the default dynamic module.
        /// </summary>
        /// <remarks>
        /// This instance is very temporarily, because it will persist on disk until
        /// the process has ended. This can cause, in case a temp path was built-up but not removed,
        /// some memory will be allocated. The actual handling relates to an assemblies contraints regarding
        /// the CLR implementation. In fact CLR holds assemblies in memory until they are unloaded, which is
        /// not supported yet. To avoid complications, one should find other ways to dispose an assembly once created.
        /// e.g. keeping track on recently built up modules, monitoring the size of the temp directory and
        /// delete module if bigger than e.g. X MB, etc.
        /// </remarks>
        public static IDynamicModule DefaultModule
        {
            get { return s_DefaultModule; }
        }

        #endregion

        #region Variables

        /// <summary>
        /// Built by the default constructor, so the shared module is Run-only, is never written to
        /// disk and lives for the whole process.
        /// </summary>
        private static readonly IDynamicModule s_DefaultModule = new DynamicModule();

        #endregion
    }
}
