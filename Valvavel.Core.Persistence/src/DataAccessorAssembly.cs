/*
 * Holds one dynamic assembly and module, built with Reflection.Emit when the class is first used,
 * and shared by every caller of ModuleBuilder.
 */
using System.Reflection.Emit;
using System.Threading;
using System.Reflection;

namespace Valvavel.Core.Persistence
{
    #region DataAccessorAssembly

    // generate an dll to save the classes with reflection.emit

    internal static class DataAccessorAssembly
    {
        private const string _dllName = "AccessModule.dll";

        private static readonly AssemblyBuilder _assemblyBuilder = Thread.GetDomain().DefineDynamicAssembly(new AssemblyName("Accessor"), AssemblyBuilderAccess.RunAndSave);
        /// <summary>
        /// Must stay below the assembly field, because static initializers run in declaration order
        /// and this one reads it.
        /// </summary>
        private static readonly ModuleBuilder _moduleBuilder = _assemblyBuilder.DefineDynamicModule("AccessModul", _dllName);

        public static ModuleBuilder ModuleBuilder
        {
            get { return _moduleBuilder; }
        }
    }
    #endregion
}
