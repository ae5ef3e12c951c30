/*
 * Validates a resource value read from a resource definition element and converts it to its
 * declared type, then builds and caches such resources on demand. When the deserializer reports
 * the object created, Resource.OnObjectCreated checks value, name and type and converts the value
 * with the deserializer's type converter provider. ResourceNodeInfo keeps one resource element and
 * the deserializer that builds it, and creates the object only when Resource or
 * ProcessResourceNode is called. A result not marked Copy is built once and cached, and the node
 * and deserializer are released; a Copy result is rebuilt on every request.
 */
using System;
using System.ComponentModel;
using System.IO;

using Valvavel.Core.Common.XmlMapper;

namespace Valvavel.Core.Presentation.Lux
{
	/// <summary>
	/// Represents a named resource, that has its value given directly in a resource definition document.
	/// </summary>
	public class Resource : IResource, INotifiable
	{
		#region Instance Data
		private string _name;
		/// <summary>
		/// When true, ResourceNodeInfo rebuilds this resource from its element on each request
		/// instead of caching one instance.
		/// </summary>
		private bool _copy;
		private object _value;
		private Type _type;
		#endregion

		#region IResource Members

		/// <summary>
		/// See <see cref="IResource">IResource</see>.<see cref="IResource.Name">Name</see>.
		/// </summary>
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// See <see cref="IResource">IResource</see>.<see cref="IResource.Value">Value</see>.
		/// </summary>
		public object Value
		{
			get { return _value; }
			set { _value = value; }
		}

		/// <summary>
		/// Gets or sets the type of the resource.
		/// </summary>
		public Type Type
		{
			get { return _type; }
			set { _type = value; }
		}

		/// <summary>
		/// Determines whether this resource should be processed on each usage by copying this resource or whether it
		/// should be processed only once.
		/// </summary>
		public bool Copy
		{
			get { return _copy; }
			set { _copy = value; }
		}
		#endregion

		#region IResource Members
		/// <summary>
		/// See <see cref="INotifiable">INotifiable</see>.<see cref="INotifiable.OnObjectCreating">OnObjectCreating</see>.
		/// </summary>
		public void OnObjectCreating(
			IParsingContext parsingContext)
		{}
		/// <summary>
		/// See <see cref="INotifiable">INotifiable</see>.<see cref="INotifiable.OnObjectCreated">OnObjectCreated</see>.
		/// </summary>
		public virtual void OnObjectCreated(
			IParsingContext parsingContext)
		{
			if (parsingContext == null)
				throw new ArgumentNullException("parsingContext");

			if (_value == null)
				throw new ResourceException(
					Res.String["Resources.Error.NoResourceValue",
					XmlMapperBase.GetNodeInformation(parsingContext.RelatedXmlElement)]);
			if (_name == null)
				throw new ResourceException(
					Res.String["Resources.Error.ResourceWithNoName", 
					XmlMapperBase.GetNodeInformation(parsingContext.RelatedXmlElement)]);
			if (_type == null)
				throw new ResourceException(
					Res.String["Resources.Error.NoResourceType", 
					XmlMapperBase.GetNodeInformation(parsingContext.RelatedXmlElement)]);

			// A value that already is an instance of the declared type, such as a string value
			// with Type string, is kept as is and no converter is fetched.
			if(_type.IsAssignableFrom(_value.GetType()))
				return;

			TypeConverter converter = 
				parsingContext.Deserializer.TypeConverterProvider.GetTypeConverter(_type);

			// A value of a type the converter cannot take is accepted only if it is a Stream and
			// the converter reads strings; the stream is then read to its end as text.
			if(!converter.CanConvertFrom(_value.GetType()))
			{
				if(typeof(Stream).IsAssignableFrom(_value.GetType()) &&
					converter.CanConvertFrom(typeof(string)))
				{
					Stream s = (Stream)_value;
					string v;
					using(StreamReader sr = new StreamReader(s))
					{
						v = sr.ReadToEnd();
					}
					s.Dispose();

					// Text read from the stream goes to ConvertFrom, not to
					// ConvertFromInvariantString as string values do below.
					_value = converter.ConvertFrom(v);
					return;
				}
				else
					throw new ResourceException(
						Res.String["Resources.Error.InvalidResourceType",
						XmlMapperBase.GetNodeInformation(parsingContext.RelatedXmlElement)]);
			}

			// String values are parsed with the invariant culture; other accepted types go through
			// ConvertFrom.
			if(_value is string)
				_value = converter.ConvertFromInvariantString((string)_value);
			else
				_value = converter.ConvertFrom(_value);
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		object IResource.Value
		{
			get { return _value; }
		}
		#endregion
	}
	/// <summary>
	/// Stands for one resource element of a definition document; the provider keeps one per name
	/// and builds the resource only when it is first requested.
	/// </summary>
	internal class ResourceNodeInfo
	{
		#region Instance Data
		private string _resourceName;
		private IResource _processedResource;
		private bool _copy;
		private string _xPath;
		private IDeserializer _deserializer;
		private System.Xml.XmlElement _resourceNode;
		#endregion

		#region ResourceNodeInfo Interface
		public ResourceNodeInfo(
			string resourceName,
			System.Xml.XmlElement resourceNode,
			IDeserializer deserializer)
		{
			// An empty name is rejected as well, with ArgumentNullException.
			if(string.IsNullOrEmpty(resourceName))
				throw new ArgumentNullException("resourceName");
			if(resourceNode == null)
				throw new ArgumentNullException("resourceNode");
			if(deserializer == null)
				throw new ArgumentNullException("deserializer");

			_resourceName = resourceName;
			_resourceNode = resourceNode;
			_deserializer = deserializer;
			// The node location is taken now so that duplicate-name errors can still cite it after
			// the node is released.
			_xPath = XmlMapperBase.GetNodeInformation(_resourceNode);
		}

		public string ResourceName
		{
			get { return _resourceName; }
		}

		public IResource Resource
		{
			get 
			{
				ProcessResourceNode();
			
				return _processedResource;
			}
		}
		public bool Copy
		{
			get { return _copy; }
			
			set 
			{ 
				_copy = value; 
			} 
		}
		/// <summary>
		/// Copy forces false, so a Copy resource is rebuilt from its node on every access to
		/// Resource.
		/// </summary>
		public bool Processed
		{ 
			get
			{
				if(Copy)
					return false;

				return (_processedResource != null);
			}
		}
		public string XPath
		{
			get
			{return _xPath;}
		}
		#endregion

		#region Support methods
		public void ProcessResourceNode()
		{
			if(Processed)
				return;

			IParsingContext context;

			Object result = _deserializer.CreateObject(_resourceNode,null,null,out context);

			_processedResource = result as IResource;

			if(_processedResource == null)
				throw new ResourceException(
					Res.String["Resources.Error.InvalidResourceNode",
					XmlMapperBase.GetNodeInformation(_resourceNode),_resourceName]);

			// Only a concrete Resource carries a Copy flag; other IResource results keep the
			// current Copy value and are cached when it is false.
			Resource resource = result as Resource;
			if(resource != null)
				Copy = resource.Copy;

			// A cached resource no longer needs its node or deserializer; a Copy resource keeps
			// both so it can be rebuilt.
			if(!Copy)
			{
				_resourceNode = null;
				_deserializer = null;
			}
		}
		#endregion
	}
}
