using System.Xml;
using System;
using System.Xml.Schema;
using System.Collections.Generic;

namespace Valvavel.Core.Common.XmlMapper
{
	/// <summary>
	/// Provides a default implementation for IParsingContext.
	/// </summary>
	public class ParsingContext : IParsingContext
	{
		#region Fields (10) 

		private IDeserializer _deserializer;
		private IParsingContext _parentContext;
		private object _relatedInstance;
		/// <summary>
		/// Child contexts are never added here; the list exists from construction so ChildContexts
		/// never returns null and the recursive search can iterate it unconditionally.
		/// </summary>
		private List<IParsingContext> _childContexts = new List<IParsingContext>();
		private XmlElement _relatedXmlElement;
		private string _objectId;
		private bool _generateMember;
		private object _customContext;
		private Dictionary<object, object> _customInfo;
		private bool _ignoreNode;

		#endregion Fields 

		#region Constructors (1) 

		/// <summary>
		/// Constructor.
		/// </summary>
		public ParsingContext(IDeserializer deserializer, IParsingContext parent, object relatedInstance, XmlElement relatedElement)
		{
			if (deserializer == null)
				throw new ArgumentNullException("deserializer");
			// The parent and related instance may be null, but the element may not: type-name
			// prefixes are resolved against it later.
			if (relatedElement == null)
				throw new ArgumentNullException("relatedNode");

			#region Code (9) 

			_deserializer = deserializer;
			_parentContext = parent;
			_relatedInstance = relatedInstance;
			_relatedXmlElement = relatedElement;
			#endregion Code 

		}

		#endregion

		#region Properties (11) 

		/// <summary>
		/// Returns the invoking deserializer.
		/// </summary>
		public IDeserializer Deserializer
		{
			get { return _deserializer; }
		}

		/// <summary>
		/// Returns the parent context information.
		/// </summary>
		/// <returns></returns>
		public IParsingContext ParentContext
		{
			get { return _parentContext; }
		}

		/// <summary>
		/// Returns the related object.
		/// </summary>
		/// <returns></returns>
		public object RelatedObject
		{
			get { return _relatedInstance; }
			set
			{
				// Null is accepted at construction but rejected here, so once set the related
				// object can only be replaced by another instance.
				if (value == null)
					throw new ArgumentNullException("value");
				_relatedInstance = value;
			}
		}

		/// <summary>
		/// Returns the related XmlElement.
		/// </summary>
		/// <returns></returns>
		public XmlElement RelatedXmlElement
		{
			get { return _relatedXmlElement; }
		}

		/// <summary>
		/// The identifier of an object in a serialized from.
		/// </summary>
		public string ObjectId
		{
			get { return _objectId; }
			set { _objectId = value; }
		}

		/// <summary>
		/// The value to determine whether or not to generate a member 
		/// property or field.
		/// </summary>
		public bool GenerateMember
		{
			get { return _generateMember; }
			set { _generateMember = value; }
		}

		/// <summary>
		/// Returns a list of child contexts.
		/// </summary>
		public IList<IParsingContext> ChildContexts
		{
			get { return _childContexts; }
		}

		/// <summary>
		/// Gets or sets a custom object.
		/// </summary>
		public object CustomContext
		{
			get { return _customContext; }
			set { _customContext = value; }
		}

		/// <summary>
		/// A collection of custom information.
		/// </summary>
		public Dictionary<object, object> CustomInfo
		{
			get
			{
				// Created on first access, so contexts that never store custom information never
				// allocate a dictionary.
				if (_customInfo == null)
				{
					_customInfo = new Dictionary<object, object>();
				}
				return _customInfo;
			}
		}

		/// <summary>
		/// Returns whether or not to ignore the xml node.
		/// </summary>
		/// <returns></returns>
		public bool IgnoreNode
		{
			get { return _ignoreNode; }
			set { _ignoreNode = value; }
		}

		#endregion Properties 

		#region Methods (2) 

		/// <summary>
		/// Finds a parsing context by the ObjectId.
		/// </summary>
		/// <param name="objectId">The id to search by.</param>
		/// <returns>A parsing context.</returns>
		public IParsingContext FindByObjectId(string objectId)
		{
			// Climbs to the root first so the search covers the whole tree, including siblings and
			// ancestors of this context, not just its descendants.
			IParsingContext iter = this;

			while (iter.ParentContext != null)
				iter = iter.ParentContext;

			return iter.FindByObjectIdInChildren(objectId);
		}

		/// <summary>
		/// Finds a parsing context by the ObjectId in the list of child contexts.
		/// </summary>
		/// <param name="objectId">The id to search by.</param>
		/// <returns>A parsing context.</returns>
		public IParsingContext FindByObjectIdInChildren(string objectId)
		{
			// A context whose ObjectId was never set matches a null search id, so
			// FindByObjectId(null) returns the first such context in depth-first order.
			if (ObjectId == objectId)
			{
				return this;
			}

			IParsingContext search;

			// Depth-first, in insertion order; when two contexts share an id, the first one
			// reached wins.
			foreach (IParsingContext context in ChildContexts)
			{
				search = context.FindByObjectIdInChildren(objectId);
				if (search != null)
					return search;
			}

			return null;
		}
		#endregion Methods 
	}
}
