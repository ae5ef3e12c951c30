using System;
using System.ComponentModel;
using System.IO;

using Valvavel.Core.Common.XmlMapper;

namespace Valvavel.Core.Presentation.Lux
{
    /// <summary>
    /// A property setter is the basic element one uses to declare how to set the value of a property of an object. A setter
    /// have a name, which distinguishes it from other setters in a style, a value, which is applied to the property declared 
    /// in the name and a type, which is the type of the property. <see cref="Style">Styles</see> use
    /// property setters in templates to define extendable rules.
    /// </summary>
    public class PropertySetter : INotifiable
    {
        #region Instance Data
        private string _name;
        private PropertyDescriptor _descriptor;
        private object _value;
        private Type _type;
        #endregion

        #region PropertySetter Interface
        /// <summary>
        /// Gets or sets the name of the property. 
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Gets or sets the value the property setter sets.
        /// </summary>
        public object Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// Gets or sets the property type. During deserialization this value is set as part of
        /// the deserialization process.
        /// </summary>
        public Type Type
        {
            get { return _type; }
            protected set { _type = value; }
        }

        /// <summary>
        /// Gets the associated <see cref="System.ComponentModel.PropertyDescriptor">PropertyDescriptor</see>,
        /// which represents the property in the target class. You must ensure that the property described by the 
        /// <c>Name</c> attribute exists. The associated property discriptor is generated and filled during deserialization.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public PropertyDescriptor AssociatedPropertyDescriptor
        {
            get { return _descriptor; }
            protected set { _descriptor = value; }
        }
        #endregion

        #region INotifiable Members
        /// <summary>
        /// See <see cref="INotifiable">INotifiable</see>.<see cref="INotifiable.OnObjectCreating">OnObjectCreating</see>.
        /// </summary>
        public void OnObjectCreating(
            IParsingContext parsingContext)
        { }
        /// <summary>
        /// See <see cref="INotifiable">INotifiable</see>.<see cref="INotifiable.OnObjectCreated">OnObjectCreated</see>.
        /// </summary>
        public virtual void OnObjectCreated(
            IParsingContext parsingContext)
        {
            if (parsingContext == null)
                throw new ArgumentNullException("parsingContext");

            if (_value == null)
                throw new StyleException(
                    Res.String["Styles.Error.InvalidPropertyValue",
                               XmlMapperBase.GetNodeInformation(parsingContext.RelatedXmlElement)]);

            // A setter is valid only as a direct child of a Template, because the property is
            // looked up on that template's target type.
            Template parentTemplate = parsingContext.ParentContext.RelatedObject as Template;

            if (parentTemplate == null)
                throw new StyleException(
                    Res.String["Styles.Error.PropertySetterOutOfTemplate",
                                XmlMapperBase.GetNodeInformation(parsingContext.RelatedXmlElement)]);

            Type styleType = parentTemplate.TargetType;

            if (_name == null)
                throw new StyleException(
                    Res.String["Styles.Error.InvalidPropertyName",
                                XmlMapperBase.GetNodeInformation(parsingContext.RelatedXmlElement),
                                String.Empty, styleType]);

            if (styleType == null)
                throw new StyleException(
                    Res.String["Styles.Error.NoTemplateTargetType",
                                XmlMapperBase.GetNodeInformation(parsingContext.RelatedXmlElement)]);

            // The property is resolved by name through TypeDescriptor on the target type. Its type
            // then decides which converter is used.
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(parentTemplate.TargetType);

            PropertyDescriptor descriptor = properties[_name];
            if (descriptor == null)
                throw new StyleException(
                    Res.String["Styles.Error.InvalidPropertyName",
                               XmlMapperBase.GetNodeInformation(parsingContext.RelatedXmlElement), _name, styleType]);

            _type = descriptor.PropertyType;
            _descriptor = descriptor;

            TypeConverter converter =
                parsingContext.Deserializer.TypeConverterProvider.GetTypeConverter(_type);

            // The value is converted once, here at parse time. Apply later assigns the already
            // converted value.
            if (!converter.CanConvertFrom(_value.GetType()))
            {
                if (typeof(Stream).IsAssignableFrom(_value.GetType()) &&
                    converter.CanConvertFrom(typeof(string)))
                {
                    Stream s = (Stream)_value;
                    string v;
                    using (StreamReader sr = new StreamReader(s))
                    {
                        v = sr.ReadToEnd();
                    }
                    // The stream is already disposed along with its reader. This call has no
                    // further effect.
                    s.Dispose();

                    _value = converter.ConvertFromInvariantString(v);
                    return;
                }
                else
                    throw new ResourceException(
                        Res.String["Resources.Error.InvalidResourceType",
                                   XmlMapperBase.GetNodeInformation(parsingContext.RelatedXmlElement)]);
            }

            // Strings are converted with the invariant culture, so document values do not depend
            // on the current culture.
            if (_value is string)
                _value = converter.ConvertFromInvariantString((string)_value);
            else
                _value = converter.ConvertFrom(_value);
        }
        #endregion
    }
}
