/*
 * Turns attribute values of the form "{prefix:Tag argument}", where prefix is the one bound to
 * LuxDeserializer.SpecialNamespace, into objects. IsTagValue tests a value and caches that prefix;
 * ProcessTagValue splits the tag name from the argument and calls the delegate registered for the
 * name. Of the three built-in tags, Resource fetches a named resource from the deserializer's
 * resource provider, File opens a stream through the reference resolver and converts it, and Ref
 * returns the object created for an id. ProcessTagValue measures the prefix from the cached field,
 * so IsTagValue must have run before it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

using Valvavel.Core.Common.XmlMapper;

namespace Valvavel.Core.Presentation.Lux
{
    /// <summary>
    /// Handles Lux tags, if a handler is available for the assoziated keyword.
    /// Tags have the following format
    /// 
    /// xmlns:ref="http://www.tallatix.de/lux/2005"
    /// Attribute: Name="{ref:Tag Arguments}"
    /// </summary>
    public class TagHandler : ITagHandlerService
    {
        #region Nested type: ProcessTagValueHandler
        /// <summary>
        /// tagValue is the argument text after the tag name; dataMember may be null, and then
        /// valueType alone gives the target type.
        /// </summary>
        protected delegate object ProcessTagValueHandler(
        string tagValue,
        Type valueType,
            IDataMember dataMember,
        IParsingContext context);
        #endregion

        #region Instance Data
        private Dictionary<string, ProcessTagValueHandler> _handlers = new Dictionary<string, ProcessTagValueHandler>();
        /// <summary>
        /// Taken from the element parsed during the first IsTagValue call and reused for every
        /// later value.
        /// </summary>
        private string _specialNamespacePrefix;
        #endregion

        #region Tag names
        /// <summary>
        /// Tag name for resource tags.
        /// </summary>
        public const string ResourceTagName = "Resource";
        /// <summary>
        /// Tag name for file tags.
        /// </summary>
        public const string FileTagName = "File";
        /// <summary>
        /// Tag name for reference tags.
        /// </summary>
        public const string RefTagName = "Ref";
        #endregion

        /// <summary>
        /// Gets the registered tag handlers by their tag names.
        /// </summary>
        protected Dictionary<string, ProcessTagValueHandler> Handlers
        {
            get { return _handlers; }
        }

        /// <summary>
        /// A subclass can add or replace entries through Handlers after this constructor has run.
        /// </summary>
        public TagHandler()
        {
            _handlers[ResourceTagName] = HandleResourceTag;
            _handlers[FileTagName] = HandleFileTag;
            _handlers[RefTagName] = HandleRefTag;
        }

        #region ITagHandlerService Members
        /// <summary>
        /// Implements <see cref="ITagHandlerService">ITagHandlerService</see>.<see cref="ITagHandlerService.IsTagValue">IsTagValue</see>.
        /// </summary>
        public virtual bool IsTagValue(
            string value, 
            IParsingContext parsingContext)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            if (parsingContext == null)
                throw new ArgumentNullException("parsingContext");

            if (!value.StartsWith("{", StringComparison.Ordinal))
                return false;

            if (_specialNamespacePrefix == null)
                _specialNamespacePrefix = parsingContext.RelatedXmlElement.GetPrefixOfNamespace(LuxDeserializer.SpecialNamespace);

            foreach (string tagName in _handlers.Keys)
            {
                // A tag name must be followed by a space, and the value must end with "}". With
                // prefix "ref", "{ref:Resource Title}" matches, while "{ref:Resource}" does not.
                if (value.StartsWith("{" + _specialNamespacePrefix + ":" + tagName + " ", StringComparison.Ordinal) &&
                    value[value.Length - 1] == '}')
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Implements <see cref="ITagHandlerService">ITagHandlerService</see>.<see cref="ITagHandlerService.ProcessTagValue">ProcessTagValue</see>.
        /// </summary>
        public virtual object ProcessTagValue(
            string value, 
            Type valueType,
            IDataMember dataMember,
            IParsingContext parsingContext)
        {
            // The first space ends the tag name; an index of 0 or -1 means no separator.
            int separatorOffset = value.IndexOf(' ');

            if (separatorOffset <= 0)
                throw new TagHandlerException(
                    Res.String["TagHandler.Error.InvalidTag", XmlMapperBase.GetNodeInformation(parsingContext.RelatedXmlElement), value]);

            // The length covers "{", the prefix and ":". For "{ref:Resource Title}", prefixLength
            // is 5 and separatorOffset 13, so tagName is Substring(5, 8) = "Resource" and tagValue
            // is Substring(13, 6) trimmed to "Title".
            int prefixLength = _specialNamespacePrefix.Length + 2;

            string tagName = value.Substring(prefixLength, separatorOffset - prefixLength).Trim();

            // The trailing "}" is cut off; spaces inside the argument are kept and only the ends
            // are trimmed.
            string tagValue = value.Substring(separatorOffset, value.Length - separatorOffset - 1).Trim();

            if (!Handlers.ContainsKey(tagName))
                throw new TagHandlerException(
                    Res.String["TagHandler.Error.NoTagHandler",
                    XmlMapperBase.GetNodeInformation(parsingContext.RelatedXmlElement), value]);

            return HandleTag(tagName, tagValue, valueType, dataMember, parsingContext);
        }
        #endregion

        #region Support methods
        /// <summary>
        /// Called only after ProcessTagValue has confirmed that Handlers holds tagName, so the
        /// lookup here finds it.
        /// </summary>
        protected virtual object HandleTag(
            string tagName,
            string tagValue,
            Type valueType,
            IDataMember dataMember,
            IParsingContext parsingContext)
        {
            return Handlers[tagName](tagValue, valueType, dataMember, parsingContext);
        }

        private object HandleResourceTag(
            string tagValue,
            Type valueType,
            IDataMember dataMember,
            IParsingContext context)
        {
            // Resource and file tags need the resource provider and reference resolver of a
            // LuxDeserializer.
            LuxDeserializer luxDeserializer = context.Deserializer as LuxDeserializer;
            if (luxDeserializer == null)
                throw new LuxDeserializerException(Res.String["LuxDeserializer.Error.DeserializerMustBeLuxDeserializer"]);

            IResource resource;
            // A lookup failure is rethrown with the element location and tag argument, keeping the
            // first exception as inner exception.
            try
            {
                resource = luxDeserializer.ResourceProvider[tagValue];
            }
            catch(ResourceException e)
            {
                throw new ResourceException(
                    Res.String["TagHandler.Error.InvalidResource",
                    XmlMapperBase.GetNodeInformation(context.RelatedXmlElement), tagValue, e.Message], e);
            }

            // No conversion is done: the resource value must already be assignable to valueType,
            // so an Int32 resource for a String target is rejected.
            if (!valueType.IsAssignableFrom(resource.Value.GetType()))
                throw new ResourceException(
                    Res.String["TagHandler.Error.InvalidResourceType",
                    XmlMapperBase.GetNodeInformation(context.RelatedXmlElement),resource.Value.GetType().ToString(),
                    valueType.ToString()]);

            return resource.Value;
        }

        private object HandleFileTag(
            string tagValue,
            Type valueType,
            IDataMember dataMember,
            IParsingContext context)
        {
            LuxDeserializer luxDeserializer = context.Deserializer as LuxDeserializer;
            if (luxDeserializer == null)
                throw new LuxDeserializerException(Res.String["LuxDeserializer.Error.DeserializerMustBeLuxDeserializer"]);

            // The stream is fetched before the try block so the catch block can dispose it.
            Stream stream = luxDeserializer.ReferenceResolver.GetStream(tagValue);

            try
            {
                if (stream == null)
                    throw new TagHandlerException(
                        Res.String["TagHandler.Error.InvalidFileReference", XmlMapperBase.GetNodeInformation(context.RelatedXmlElement), tagValue]);

                // For an Object target the raw stream is returned undisposed and the caller owns
                // it.
                if ((dataMember == null && valueType == typeof(Object)) ||
                   (dataMember != null && dataMember.DataMemberType == typeof(Object)))
                    return stream;

                TypeConverter converter;
                // The converter is looked up for the data member when there is one, otherwise for
                // valueType.
                if (dataMember == null)
                    converter = luxDeserializer.TypeConverterProvider.GetTypeConverter(valueType);
                else
                    converter = luxDeserializer.TypeConverterProvider.GetTypeConverter(dataMember);

                if(converter == null)
                    throw new TypeConversionException(
                        Res.String["TypeConversion.Error.NoTypeConverter", XmlMapperBase.GetNodeInformation(context.RelatedXmlElement),valueType]);

                // A converter that reads streams is preferred; reading the stream as text is used
                // only when it cannot.
                if(converter.CanConvertFrom(typeof(Stream)))
                {
                    object obj = converter.ConvertFrom(stream);
                    stream.Dispose();
                    return obj;
                }
                // The whole stream is read as text and parsed with the invariant culture.
                if(converter.CanConvertFrom(typeof(string)))
                {
                    using(StreamReader reader = new StreamReader(stream))
                    {
                        object obj = converter.ConvertFromInvariantString(reader.ReadToEnd());
                        stream.Dispose();
                        return obj;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure in the try block, including the exceptions thrown there, disposes
                // the stream before rethrowing.
                if (stream != null)
                    stream.Dispose();

                throw;
            }

            // Reached when the converter accepts neither Stream nor string.
            throw new TypeConversionException(
                Res.String["TypeConversion.Error.NoTypeConverter", XmlMapperBase.GetNodeInformation(context.RelatedXmlElement), valueType]);
        }

        private object HandleRefTag(
            string tagValue,
            Type valueType,
            IDataMember dataMember,
            IParsingContext context)
        {
            // As in HandleFileTag, the data member's type takes precedence over valueType.
            Type destinationType;
            if (dataMember != null)
                destinationType = dataMember.DataMemberType;
            else
                destinationType = valueType;

            // Null when no parsing context holds an object with this id.
            IParsingContext relatedContext = context.FindByObjectId(tagValue);
            if (relatedContext == null)
                throw new TagHandlerException(
                    Res.String["TagHandler.Error.NoObjectWithId",
                    XmlMapperBase.GetNodeInformation(context.RelatedXmlElement), tagValue]);

            // The referenced object itself is returned, so its runtime type must be assignable to
            // the destination type.
            if (!destinationType.IsAssignableFrom(relatedContext.RelatedObject.GetType()))
                throw new TagHandlerException(
                    Res.String["TagHandler.Error.InvalidReferenceType",
                    XmlMapperBase.GetNodeInformation(context.RelatedXmlElement), tagValue]);

            return relatedContext.RelatedObject;
        }
        #endregion
    }
}
