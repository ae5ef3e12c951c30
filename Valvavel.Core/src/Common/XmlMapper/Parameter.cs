/*
 * Holds the name, value and target type of a constructor parameter, and in OnObjectCreated checks
 * that all three are set and converts the value to that type. A value already assignable to the
 * type is kept as is. Otherwise a type converter from the parsing context's deserializer is used,
 * and a stream is first read to text when its converter only accepts strings.
 */
namespace Valvavel.Core.Common.XmlMapper {
	using System;
	using System.IO;
	using System.ComponentModel;

	/// <summary>	
	/// Constructor parameter class
	/// </summary>	
	public class Parameter : INotifiable {
		private string _name;
		private object _value;
		private Type _type;

		/// <summary>	
		/// The parameter name
		/// </summary>	
		public string Name {
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>	
		/// The parameter value
		/// </summary>	
		public object Value {
			get { return _value; }	
			set { _value = value; }
		}

		/// <summary>	
		/// The parameter type
		/// </summary>	
		public Type Type {
			get { return _type; }
			set { _type = value; }
		}
		
		/// <summary>	
		/// OnObjectCreating
		/// </summary>	
		/// <param name="parsingContext">Parsing Context</param>	
		public void OnObjectCreating(IParsingContext parsingContext) {
		}
		
		/// <summary>	
		/// OnObjectCreated
		/// </summary>	
		/// <param name="parsingContext">Parsing Context</param>	
		public virtual void OnObjectCreated(IParsingContext parsingContext) {
			if (parsingContext == null) {
				throw new ArgumentNullException("parsingContext");
			}
			// Each missing part raises an XmlMapperException that carries the related node's
			// information.
			if (_value == null) {
				throw new XmlMapperException(Res.String["Constructor.Error.NoValue", XmlMapperBase.GetNodeInformation(parsingContext.RelatedXmlElement)]);
			}
			if (_name == null) {
				throw new XmlMapperException(Res.String["Constructor.Error.NoName", XmlMapperBase.GetNodeInformation(parsingContext.RelatedXmlElement)]);
			}
			if (_type == null) {
				throw new XmlMapperException(Res.String["Constructor.Error.NoType", XmlMapperBase.GetNodeInformation(parsingContext.RelatedXmlElement)]);
			}
			// No conversion is needed here; for example, a string value for a parameter typed
			// object is kept.
			if (_type.IsAssignableFrom(_value.GetType())) {
				return;
			}
			TypeConverter converter = parsingContext.Deserializer.TypeConverterProvider.GetTypeConverter(_type);
			if (!converter.CanConvertFrom(_value.GetType())) {
				// Stream fallback: a stream value for an int parameter, whose converter accepts
				// strings, is read to its full text, which is then converted.
				if (typeof(Stream).IsAssignableFrom(_value.GetType()) && 
					converter.CanConvertFrom(typeof(string))) {
					Stream stream = _value as Stream;
					string content;
					using (StreamReader sr = new StreamReader(stream)) {
						content = sr.ReadToEnd();
					}
					stream.Dispose();
					_value = converter.ConvertFrom(content);
					return;
				}
				throw new XmlMapperException(Res.String["Constructor.Error.InvalidType", XmlMapperBase.GetNodeInformation(parsingContext.RelatedXmlElement)]);
			}
			// Converting from the invariant string makes "1.5" parse the same way under any
			// current culture.
			if (_value is string) {
				_value = converter.ConvertFromInvariantString((string)_value);
			}
			else {
				_value = converter.ConvertFrom(_value);
			}
		}
	}
}
