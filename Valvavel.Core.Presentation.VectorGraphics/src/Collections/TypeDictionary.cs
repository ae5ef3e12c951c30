using System;
using System.Collections.Generic;

namespace Valvavel.Core.Presentation.VectorGraphics.Collections
{
    /// <summary>Types by a key (a MIME type, a tag name), and instances made of them.</summary>
    public class TypeDictionary : Dictionary<string, Type>
    {
        /// <summary>Makes an instance of the key's type with the constructor that takes args.</summary>
        public object CreateInstance(string key, object[] args)
        {
            Type type;
            if (!TryGetValue(key, out type))
            {
                return null;
            }
            return Activator.CreateInstance(type, args);
        }
    }
}
