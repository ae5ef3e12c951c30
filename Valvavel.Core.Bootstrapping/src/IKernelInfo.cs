using System;
using System.Collections.Generic;

namespace Valvavel.Core.Bootstrapping
{
    /// <summary>
    /// Defines the kernel info.
    /// <para>
    /// Specifies which kernel implementations will be initialized and which
    /// configuration fragments will be registered beforehand by the bootstrapper.
    /// </para>
    /// </summary>
    public interface IKernelInfo
    {
        /// <summary>
        /// Gets the kernel path.
        /// </summary>
        /// <value>The kernel path.</value>
        string KernelPath { get; }

        /// <summary>
        /// Gets the type of the kernel interface.
        /// </summary>
        /// <value>The type of the kernel interface.</value>
        Type KernelInterfaceType { get; }

        /// <summary>
        /// Gets the type of the kernel.
        /// </summary>
        /// <value>The type of the kernel.</value>
        Type KernelType { get; }

        /// <summary>
        /// Gets the fragment pathes. Key is the value for the wildcard and the value is the fragmentpath.
        /// </summary>
        /// <value>The fragment pathes.</value>
        IDictionary<string, IEnumerable<string>> FragmentPathes { get; }
    }
}
