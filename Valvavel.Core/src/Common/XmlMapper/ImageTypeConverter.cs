using System.ComponentModel;
using System;
using System.Drawing;
using System.Reflection;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Valvavel.Core.Common.XmlMapper
{
	/// <summary>
	/// Provides a type converter for converting an image to and from a base64 encoded string representation.
	/// </summary>
	public class ImageTypeConverter : TypeConverter
	{
		#region Methods (3) 

		/// <summary>
		/// Returns whether or not the type converter can convert sourceType to an image.
		/// </summary>
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
				return true;
			
			// Any Stream subtype qualifies, for example a FileStream or a MemoryStream.
			if (typeof(Stream).IsAssignableFrom(sourceType))
				return true;
			
			if (typeof(Image).IsAssignableFrom(sourceType))
				return true;

			return false;
		}

		/// <summary>
		/// Gets whether or not the type converter can convert an image 
		/// to a destinationType.
		/// </summary>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == typeof(string))
				return true;
			return false;
		}

		/// <summary>
		/// Converts a base64 encoded string to an image.
		/// </summary>
		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			if (value == null) 
				throw new ArgumentNullException("value");

			string base64 = value as string;
			if (base64 != null)
			{
				// The string holds BinaryFormatter output produced by ConvertTo, not raw image
				// file bytes.
				using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(base64)))
				{
					BinaryFormatter f = new BinaryFormatter();
					// The binder rejects any type outside System.Drawing that does not derive from
					// Image before it is instantiated.
					f.Binder = new ImageSerializationBinder();
					return (Image)f.Deserialize(ms);
				}

			}

			Stream stream = value as Stream;
			if (stream != null)
			{
				// The whole stream is read in one call from its current position; the cast limits
				// it to int.MaxValue bytes.
				int length = (int)stream.Length;
				MemoryStream ms = new MemoryStream(length);
				byte[] buff = new byte[length];
				stream.Read(buff, 0, length);
				ms.Write(buff, 0, length);
				ms.Position = 0;
				// The image is decoded from the copy, so the caller's stream can be disposed here.
				// The converter takes ownership of that stream.
				Image result = Image.FromStream(ms);
				stream.Dispose();
				return result;
			}

			// Image instances pass through unchanged.
			if (typeof(Image).IsAssignableFrom(value.GetType()))
				return value;
   
			throw new NotSupportedException();
		}

		/// <summary>
		/// Converts an image to a base64 encoded string.
		/// </summary>
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			// Only Image values are handled; any other value throws InvalidCastException whatever
			// destinationType is.
			Image image = (Image)value;
			using (MemoryStream ms = new MemoryStream())
			{
				BinaryFormatter f = new BinaryFormatter();
				f.Serialize(ms, image);
				ms.Flush();
				// InsertLineBreaks wraps the output every 76 characters; FromBase64String ignores
				// that whitespace when reading it back.
				return Convert.ToBase64String(ms.ToArray(),
					Base64FormattingOptions.InsertLineBreaks);
			}   
		}
		#endregion 

		/// <summary>
		/// Restricts deserialization to image types of System.Drawing.
		/// </summary>
		private sealed class ImageSerializationBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				Type type = null;
				// The comma in the prefix makes this match only the System.Drawing assembly, not
				// names such as System.Drawing.Design.
				if (assemblyName != null && assemblyName.StartsWith("System.Drawing,", StringComparison.Ordinal))
					type = typeof(Image).Assembly.GetType(typeName, false);

				if (type == null || !typeof(Image).IsAssignableFrom(type))
					throw new SerializationException("Type '" + typeName + "' is not allowed.");

				return type;
			}
		}
	}
}
