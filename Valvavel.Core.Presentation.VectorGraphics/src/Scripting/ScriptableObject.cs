using System;
using System.Runtime.CompilerServices;

namespace Valvavel.Core.Presentation.VectorGraphics.Scripting
{
    /// <summary>
    /// Base of the objects scripts see in place of the DOM's. Each DOM object gets one wrapper,
    /// of the class named Scriptable + the name of its class (or of the nearest base class that
    /// has one).
    /// </summary>
    public class ScriptableObject : IScriptableObject
    {
        private static readonly ConditionalWeakTable<object, IScriptableObject> wrappers = new ConditionalWeakTable<object, IScriptableObject>();

        protected object baseObject;

        public ScriptableObject(object baseObject)
        {
            this.baseObject = baseObject;
        }

        public object BaseObject
        {
            get { return baseObject; }
        }

        public static IScriptableObject CreateWrapper(object obj)
        {
            if (obj == null)
            {
                return null;
            }
            IScriptableObject wrapper = obj as IScriptableObject;
            if (wrapper != null)
            {
                return wrapper;
            }
            return wrappers.GetValue(obj, CreateNewWrapper);
        }

        private static IScriptableObject CreateNewWrapper(object obj)
        {
            for (Type type = obj.GetType(); type != null; type = type.BaseType)
            {
                Type wrapperType = typeof(ScriptableObject).Assembly.GetType(typeof(ScriptableObject).Namespace + ".Scriptable" + type.Name);
                if (wrapperType != null && wrapperType.GetConstructor(new Type[] { typeof(object) }) != null)
                {
                    return (IScriptableObject)Activator.CreateInstance(wrapperType, obj);
                }
            }
            return new ScriptableObject(obj);
        }

        /// <summary>Registers a wrapper made otherwise (the window's, tied to its engine) as the object's.</summary>
        protected static void SetWrapper(object obj, IScriptableObject wrapper)
        {
            wrappers.Remove(obj);
            wrappers.Add(obj, wrapper);
        }
    }
}
