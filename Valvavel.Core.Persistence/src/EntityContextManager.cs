/*
 * Holds a name-keyed set of entity contexts built from context files, starting with those the
 * reader returns by default when the manager is constructed. The Initialize overloads take file
 * names, streams or XML documents. Under a lock, each first applies the init mode and then merges
 * the custom contexts in, so a name already present makes the merge fail. GetContext and
 * CloneContext look contexts up by name in that merged set, while CreateDetachedEntityContexts
 * builds a separate dictionary from one file that the manager does not keep. Disposing the manager
 * disposes the merged contexts and makes Default, Initialize, GetContext and CloneContext throw
 * ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Valvavel.Core.Persistence.Configuration;
using Valvavel.Core.Persistence.Runtime;
using System.IO;
using System.Xml;
using VALVAVEL.Core.Persistence.v3._0.Resources;

namespace Valvavel.Core.Persistence
{
    /// <summary> The EntityContextManager finds contexts defined in their corresponding configuration files,
    /// the custom Valvavel.Core.Persistence.conf-file and the default context file.
    /// </summary>
    internal sealed class EntityContextManager : IContextManager
    {
        #region Private Fields

        /// <summary>
        /// Set by the first Dispose call, including one from the finalizer, and checked by
        /// CheckIfObjectIsDisposed before any locked work starts.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Set only when Initialize runs in OnlyCustom mode; DefaultAndCustom leaves it unchanged,
        /// so it tells whether the constructor's contexts were replaced rather than whether
        /// Initialize was ever called.
        /// </summary>
        private bool _isInitialized;

        // MergedContexts is protected by _locker
        private EntityContextDictionary _mergedContexts = new EntityContextDictionary();

        private static readonly Logger _log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Also makes each Initialize call's reset and merge one step, so lookups never see the
        /// dictionary between them.
        /// </summary>
        private readonly object _locker = new object();
        #endregion

        #region Construction & Destruction
        /// <summary> This was meant to be a singleton, but there is no reason not to be able to instantiate it multiple times now,
        /// so the singleton code is gone.
        /// </summary>
        public EntityContextManager ()
        {
            // Read context files
            AddEntityContextsToMergedDictionary(_mergedContexts, XmlEntityContextReader.ReadContextFiles());
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Disposes the merged contexts, then suppresses the finalizer because nothing remains for
        /// it to do.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary> This method will free the resources kept alive by managed resources.
        /// </summary>
        private void Dispose(bool disposing)
        {
            // A repeated Dispose call skips the cleanup, so this manager disposes the merged
            // contexts only once.
            if (!_disposed)
            {
                if (disposing)
                {
                    // Because we are in disposing state we may safely
                    // access the fields of other objects.
                    DisposeContexts(_mergedContexts);
                }

                // This class has no unmanaged resources
            }

            _disposed = true;
        }

        /// <summary>
        /// Disposes each context in the given dictionary and then empties it, so no disposed
        /// entries stay reachable through it; a null dictionary is ignored.
        /// </summary>
        private static void DisposeContexts(IDictionary<string, IEntityContext> entityContextDictionary)
        {
            if (entityContextDictionary != null)
            {
                foreach (IEntityContext context in entityContextDictionary.Values)
                {
                    context.Dispose();
                }

                entityContextDictionary.Clear();
            }
        }

        private void CheckIfObjectIsDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(this.GetType().ToString());
            }
        }

        /// <summary> Destructor.
        /// </summary>
        ~EntityContextManager()
        {
            // The finalizer passes false, so the contexts, being managed objects, are left
            // untouched and only the disposed flag is set.
            Dispose(false);
        }
        #endregion

        #region IContextManager Members


        /// <summary>
        /// Reads the merged dictionary's default under the lock and throws instead of returning
        /// null when it reports no default.
        /// </summary>
        public IEntityContext Default
        {
            get
            {
                CheckIfObjectIsDisposed();
                lock (_locker)
                {
                    if (_mergedContexts.DefaultContext == null)
                    {
                        throw new InvalidEntityContextException("No default context defined!");
                    }

                    return _mergedContexts.DefaultContext;
                }
            }
        }

        public bool IsInitialized
        {
            get { return _isInitialized; }
        }

        /// <summary>
        /// All three overloads keep the same order: reset by init mode, then merge. The reset comes
        /// first so OnlyCustom can throw before any custom file is read.
        /// </summary>
        public void Initialize(ContextFileInitMode initMode, params string[] customContextFiles)
        {
            CheckIfObjectIsDisposed();
            lock (_locker)
            {
                ResetMergedContexts(initMode);
                AddEntityContextsToMergedDictionary(_mergedContexts, XmlEntityContextReader.ReadContextFiles(customContextFiles));
            }
        }

        public void Initialize(ContextFileInitMode initMode, params Stream[] customContextFiles)
        {
            CheckIfObjectIsDisposed();
            lock (_locker)
            {
                ResetMergedContexts(initMode);
                AddEntityContextsToMergedDictionary(_mergedContexts, XmlEntityContextReader.ReadContextFiles(customContextFiles));
            }
        }

        public void Initialize(ContextFileInitMode initMode, params XmlDocument[] customContextFiles)
        {
            CheckIfObjectIsDisposed();
            lock (_locker)
            {
                ResetMergedContexts(initMode);
                AddEntityContextsToMergedDictionary(_mergedContexts, XmlEntityContextReader.ReadContextFiles(customContextFiles));
            }
        }

        /// <summary>
        /// Returns the stored shared instance, not a copy. Example: asking for "Professional" when
        /// only "Postgres" is loaded returns the Postgres context and logs the switch; any other
        /// missing name logs the available keys and throws InvalidEntityContextException.
        /// </summary>
        public IEntityContext GetContext(string contextName)
        {
            CheckIfObjectIsDisposed();
            IEntityContext context;
            lock (_locker)
            {
                if (!_mergedContexts.TryGetValue(contextName, out context))
                {
                    // Debug workaround because Professional still exists.
                    if ("Professional" == contextName && _mergedContexts.TryGetValue("Postgres", out context))
                    {
                        _log.Debug("EntityContext: Switch from 'Professional' to 'Postgres'");

                        return context;
                    }

                    // Listing the loaded names next to the requested one shows at a glance whether
                    // the name is misspelled or the file was not loaded.
                    _log.Fatal("EntityContext: '{0}' could not be found, available ({1})", contextName, string.Join(", ", _mergedContexts.Keys));
                    throw new InvalidEntityContextException(String.Format(CultureInfo.InvariantCulture, "EntityContext: '{0}' could not be found.", contextName));
                }
            }

            return context;
        }

        /// <summary>
        /// Resolves the name with the same fallback as GetContext but hands back a deep clone, so
        /// callers can change it without affecting the shared context. Only the lookup holds the
        /// lock; DeepClone runs after it is released.
        /// </summary>
        public IEntityContext CloneContext(string contextName)
        {
            CheckIfObjectIsDisposed();
            IEntityContext originalContext;
            lock (_locker)
            {
                if (!_mergedContexts.TryGetValue(contextName, out originalContext))
                {
                    // Debug workaround because Professional still exists.
                    if ("Professional" == contextName && _mergedContexts.TryGetValue("Postgres", out originalContext))
                    {
                        _log.Debug("EntityContext: Switch from 'Professional' to 'Postgres'");
                    }
                    else
                    {
                        _log.Fatal("EntityContext: '{0}' could not be found, available ({1})", contextName, string.Join(", ", _mergedContexts.Keys));
                        throw new InvalidEntityContextException(String.Format(CultureInfo.InvariantCulture, "EntityContext: '{0}' could not be found.", contextName));
                    }
                }
            }

            // Cloning needs the concrete EntityContext type, so a context of another
            // IEntityContext implementation under that name is rejected as invalid.
            if (!(originalContext is EntityContext originalContextInternal))
            {
                throw new InvalidEntityContextException(String.Format(CultureInfo.InvariantCulture, "EntityContext: '{0}' invalid.", contextName));
            }

            return originalContextInternal.DeepClone();
        }

        /// <summary> Reads one context file and returns a dictionary of contexts found defined in it.
        ///  The key is the context name.
        /// </summary>
        /// <param name="contextFileName"></param>
        public IDictionary<string, IEntityContext> CreateDetachedEntityContexts(string contextFileName)
        {
            // A fresh dictionary means the duplicate check covers only this one file, and
            // _mergedContexts is neither read nor locked.
            Dictionary<string, IEntityContext> contextDictionary = new Dictionary<string, IEntityContext>();
            AddEntityContextsToMergedDictionary(contextDictionary, XmlEntityContextReader.ReadContextFile(contextFileName));
            return contextDictionary;
        }

        /// <summary> Reads one context file and returns a dictionary of contexts found defined in it.
        ///  The key is the context name.
        /// </summary>
        public IDictionary<string, IEntityContext> CreateDetachedEntityContexts(XmlDocument xmlContextFile)
        {
            Dictionary<string, IEntityContext> contextDictionary = new Dictionary<string, IEntityContext>();
            AddEntityContextsToMergedDictionary(contextDictionary, XmlEntityContextReader.ReadContextFile(xmlContextFile));
            return contextDictionary;
        }

        public IDictionary<string, IEntityContext> CreateDetachedEntityContexts(Stream contextFile)
        {
            Dictionary<string, IEntityContext> contextDictionary = new Dictionary<string, IEntityContext>();
            AddEntityContextsToMergedDictionary(contextDictionary, XmlEntityContextReader.ReadContextFile(contextFile));
            return contextDictionary;
        }
        #endregion

        #region Internal
        /// <summary>
        /// Wraps each XML context in an EntityContext keyed by its name; a null list adds nothing.
        /// Example: a list A, B, A adds A and B, then throws AmbiguousEntityContextException on the
        /// second A, leaving the first two in the dictionary. A name already present from earlier
        /// files fails the same way.
        /// </summary>
        private static void AddEntityContextsToMergedDictionary(IDictionary<string, IEntityContext> contextDictionary, XmlEntityContextList contextList)
        {
            if (contextList != null)
            {
                foreach (XmlEntityContext context in contextList.ContextList)
                {
                    // Detect Duplicates
                    if (contextDictionary.ContainsKey(context.Name))
                    {
                        throw new AmbiguousEntityContextException(
                            String.Format(CultureInfo.InvariantCulture, "Context '{0}' already exists.", context.Name));
                    }

                    _log.Debug("Add context '{0}' to merged dictionary", context.Name);
                    contextDictionary.Add(context.Name, new EntityContext(context));
                }
            }
        }

        /// <summary>
        /// OnlyCustom may run once. The first call disposes the contexts loaded by the constructor
        /// and starts from an empty dictionary; any later call throws NotSupportedException.
        /// DefaultAndCustom keeps what is loaded, so a custom context named like an existing one
        /// fails the merge. Other enum values throw NotImplementedException.
        /// </summary>
        private void ResetMergedContexts(ContextFileInitMode initMode)
        {
            switch (initMode)
            {
                case ContextFileInitMode.OnlyCustom:
                    if (!IsInitialized)
                    {
                        //dispose old _mergedContext and create new
                        DisposeContexts(_mergedContexts);
                        // A new instance replaces the cleared one so the merge that follows starts
                        // from an empty set.
                        _mergedContexts = new EntityContextDictionary();
                        _isInitialized = true;
                    }
                    else
                    {
                        throw new NotSupportedException(ExceptionResources.EntityContextManagerIsAlreadyInitialized);
                    }
                    break;
                case ContextFileInitMode.DefaultAndCustom:
                    break;
                default:
                    throw new NotImplementedException(String.Format(CultureInfo.InvariantCulture, "Init mode '{0}' not implemented.", initMode));
            }
        }
        #endregion
    }
}
