// Stands in for Microsoft.JScript (the JScript .NET engine of the .NET Framework), which Mono does
// not have at run time. It offers only the members the VectorGraphics scripting calls and hands
// the scripts on to Jint, a JavaScript interpreter served on NuGet.
using System;
using System.Globalization;
using Jint;
using Jint.Native;
using Jint.Runtime.Interop;

namespace Microsoft.JScript
{
    /// <summary>A script function handed to .NET code (an event listener, a timer's code).</summary>
    public class Closure
    {
        public Vsa.VsaEngine engine;
        private readonly Func<JsValue, JsValue[], JsValue> _function;

        internal Closure(Func<JsValue, JsValue[], JsValue> function, Vsa.VsaEngine engine)
        {
            _function = function;
            this.engine = engine;
        }

        /// <summary>The scope the function was made in: the global scope.</summary>
        public object GetParent()
        {
            return engine.GetMainScope();
        }

        /// <summary>Calls the function with thisob as this; the arguments go in as script values.</summary>
        public object Invoke(object thisob, params object[] arguments)
        {
            Engine jint = engine.Jint;
            JsValue thisValue = thisob is GlobalScope || thisob == null ? JsValue.Undefined : JsValue.FromObject(jint, thisob);
            JsValue[] args = new JsValue[arguments == null ? 0 : arguments.Length];
            for (int i = 0; i < args.Length; i++)
            {
                args[i] = JsValue.FromObject(jint, arguments[i]);
            }
            return _function(thisValue, args).ToObject();
        }

        // One script function gives equal closures each time it is handed over.
        public override bool Equals(object obj)
        {
            Closure other = obj as Closure;
            return other != null && other._function.Equals(_function);
        }

        public override int GetHashCode()
        {
            return _function.GetHashCode();
        }
    }

    /// <summary>The engine's global scope: named items set here are globals of the scripts.</summary>
    public class GlobalScope
    {
        private readonly Vsa.VsaEngine _engine;

        internal GlobalScope(Vsa.VsaEngine engine)
        {
            _engine = engine;
        }

        public void SetMemberValue(string name, object value)
        {
            _engine.Jint.SetValue(name, value);
        }
    }

    public class Eval
    {
        /// <summary>Runs source in the engine's global scope and gives back its completion value.</summary>
        public static object JScriptEvaluate(object source, Vsa.VsaEngine engine)
        {
            return engine.Jint.Execute(Convert.ToString(source, CultureInfo.InvariantCulture)).GetCompletionValue().ToObject();
        }
    }

    /// <summary>Turns script functions that .NET members receive into closures; all else as Jint does.</summary>
    internal class ClosureTypeConverter : ITypeConverter
    {
        private readonly DefaultTypeConverter _default;
        private readonly Vsa.VsaEngine _engine;

        public ClosureTypeConverter(Engine jint, Vsa.VsaEngine engine)
        {
            _default = new DefaultTypeConverter(jint);
            _engine = engine;
        }

        public object Convert(object value, Type type, IFormatProvider formatProvider)
        {
            Func<JsValue, JsValue[], JsValue> function = value as Func<JsValue, JsValue[], JsValue>;
            if (function != null && (type == typeof(object) || type == typeof(Closure)))
            {
                return new Closure(function, _engine);
            }
            return _default.Convert(value, type, formatProvider);
        }

        public bool TryConvert(object value, Type type, IFormatProvider formatProvider, out object converted)
        {
            Func<JsValue, JsValue[], JsValue> function = value as Func<JsValue, JsValue[], JsValue>;
            if (function != null && (type == typeof(object) || type == typeof(Closure)))
            {
                converted = new Closure(function, _engine);
                return true;
            }
            return _default.TryConvert(value, type, formatProvider, out converted);
        }
    }
}

namespace Microsoft.JScript.Vsa
{
    /// <summary>A script engine: one Jint engine with its globals.</summary>
    public class VsaEngine
    {
        private Engine _jint;
        private GlobalScope _globalScope;

        public static VsaEngine CreateEngine()
        {
            return new VsaEngine();
        }

        public VsaEngine()
        {
            _jint = new Engine();
            _jint.ClrTypeConverter = new ClosureTypeConverter(_jint, this);
            _globalScope = new GlobalScope(this);
        }

        internal Engine Jint
        {
            get
            {
                if (_jint == null)
                {
                    throw new InvalidOperationException("The engine is closed.");
                }
                return _jint;
            }
        }

        public GlobalScope GetMainScope()
        {
            return _globalScope;
        }

        public void Close()
        {
            _jint = null;
        }
    }
}
