/*
 * Describes one kernel for Bootstrapper.SetupKernel: either a KernelPath to an assembly file, or a
 * kernel type and interface type, plus a map from file wildcard to fragment directories. When
 * KernelPath is non-empty, SetupKernel loads both types from that file and ignores any given
 * types. Otherwise both types must be set.
 */
using System;
using System.Collections.Generic;

namespace Valvavel.Core.Bootstrapping
{
    public class KernelInfo : IKernelInfo
    {
        private readonly string _kernelPath;
        private readonly IDictionary<string, IEnumerable<string>> _fragmentPathes;
        private readonly Type _kernelType;
        private readonly Type _kernelInterfaceType;

        /// <summary>
        /// Starts with an empty fragment map, so no fragments are registered unless entries are
        /// added through FragmentPathes first.
        /// </summary>
        public KernelInfo(string kernelPath) :
            this(kernelPath, new Dictionary<string, IEnumerable<string>>())
        {
        }

        public KernelInfo(Type kernelInterfaceType, Type kernelType)
            :
                this(kernelInterfaceType, kernelType, null, new Dictionary<string, IEnumerable<string>>())
        {
        }

        public KernelInfo(Type kernelInterfaceType, Type kernelType, IDictionary<string, IEnumerable<string>> fragmentPathes) :
            this(kernelInterfaceType, kernelType, null, fragmentPathes)
        {
        }

        /// <summary>
        /// Both types are null here, so SetupKernel needs a non-empty kernelPath or throws
        /// InvalidOperationException.
        /// </summary>
        public KernelInfo(string kernelPath, IDictionary<string, IEnumerable<string>> fragmentPathes) :
            this(null, null, kernelPath, fragmentPathes)
        {
        }

        private KernelInfo(Type kernelInterfaceType, Type kernelType, string kernelPath, IDictionary<string, IEnumerable<string>> fragmentPathes)
        {
            _kernelInterfaceType = kernelInterfaceType;
            _kernelType = kernelType;
            _kernelPath = kernelPath;
            // Stores the caller's dictionary itself, so the caller's later changes show through
            // FragmentPathes.
            _fragmentPathes = fragmentPathes;
        }

        public string KernelPath
        {
            get { return _kernelPath; }
        }

        public Type KernelType
        {
            get { return _kernelType; }
        }

        public Type KernelInterfaceType
        {
            get { return _kernelInterfaceType; }
        }

        public IDictionary<string, IEnumerable<string>> FragmentPathes
        {
            get { return _fragmentPathes; }
        }
    }
}
