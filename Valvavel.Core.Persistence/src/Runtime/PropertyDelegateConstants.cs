
/*
 * Supplies the names "IData", "_entityHandle" and "_entity" as static read-only properties, each
 * returning the same literal on every call.
 */
namespace Valvavel.Core.Persistence.Runtime
{
    /// <summary>
    /// Helper containing constants of emitted IL code.
    /// </summary>
    internal static class PropertyDelegateConstants
    {
        public static string IDataName
        {
            get { return "IData"; }
        }

        public static string EntityHandleField
        {
            get { return "_entityHandle"; }
        }

        public static string EntityField
        {
            get { return "_entity"; }
        }
    }
}
