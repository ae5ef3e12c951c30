using System;
using System.Xml;

namespace Valvavel.Core.Common.XmlMapper
{
	/// <summary>
	/// Raised before a created object is initialized from its xml node; setting <see cref="Cancel"/> skips it.
	/// </summary>
	public class ObjectCreatingEventArgs : EventArgs
	{
		private readonly IParsingContext _parsingContext;

		public ObjectCreatingEventArgs(IParsingContext parsingContext)
		{
			_parsingContext = parsingContext;
		}

		public IParsingContext ParsingContext
		{
			get { return _parsingContext; }
		}

		public bool Cancel { get; set; }
	}

	/// <summary>
	/// Raised after an object was created and initialized from its xml node.
	/// </summary>
	public class ObjectCreatedEventArgs : EventArgs
	{
		private readonly IParsingContext _parsingContext;

		public ObjectCreatedEventArgs(IParsingContext parsingContext)
		{
			_parsingContext = parsingContext;
		}

		public IParsingContext ParsingContext
		{
			get { return _parsingContext; }
		}
	}

	/// <summary>
	/// Raised for an attribute whose namespace is neither empty nor the namespace of its element.
	/// </summary>
	public class AttributeWithNonDefaultNamespaceEventArgs : EventArgs
	{
		private readonly IParsingContext _parsingContext;
		private readonly XmlAttribute _attribute;

		public AttributeWithNonDefaultNamespaceEventArgs(IParsingContext parsingContext, XmlAttribute attribute)
		{
			_parsingContext = parsingContext;
			_attribute = attribute;
		}

		public IParsingContext ParsingContext
		{
			get { return _parsingContext; }
		}

		public XmlAttribute Attribute
		{
			get { return _attribute; }
		}
	}
}
