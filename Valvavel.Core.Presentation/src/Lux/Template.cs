using System;
using System.Collections.Generic;

namespace Valvavel.Core.Presentation.Lux
{
    /// <summary>
    /// Represents a templates. 
	/// <see cref="TargetType">Target type</see>
	/// <see cref="PropertySetters">Property setters</see>
    /// </summary>
    public class Template
    {
        #region Instance Data

        private List<PropertySetter> _propertySetters = new List<PropertySetter>();
        private Type _targetType;
        #endregion

        #region Template Interface

        /// <summary>
        /// Gets and sets the type of the object, this template is applied to. This type is not validated during parsing.
		/// Be sure to only apply styles to the types they are tailored for, if you cannot make sure that the target
		/// object can handle this style, you should make use of the check of the template capabilities using 
		/// <see cref="Template.CanApply">CanApply</see>. After successfully deserializing a template, you can retrieve
		/// the type using the <see cref="PropertySetter.Type">Type property</see>.
        /// </summary>
        public Type TargetType
        {
            get { return _targetType; }
            set { _targetType = value; }
        }
        /// <summary>
        /// Returns a list of all pairs of properties and their corresponding values.
        /// </summary>
        public IList<PropertySetter> PropertySetters
        {
            get { return _propertySetters; }
        }

        /// <summary>
        /// Returns, whether the <paramref name="target"/> object has sufficient capabilities to have this style applied on it.
        /// If a target object does not have capabilities to apply this style, e.g. the target type is derived from <c>Control</c>, but
        /// <c>String</c> is given as target, this method will return <c>false</c>.
        /// </summary>
        public virtual bool CanApply(
            object target)
        {
            if (target == null)
                throw new ArgumentNullException("target");

            // Derived types match as well. For example, a Control template accepts a Form.
            if (_targetType.IsAssignableFrom(target.GetType()))
                return true;

            return false;
        }
        /// <summary>
        /// Applies this style to the given <paramref name="target"/> object. If the target object does not has the capabilities, 
        /// an exception is thrown. To check for the capabilities use <see cref="Template.CanApply">CanApply</see>.
        /// </summary>
        public virtual void Apply(
            object target)
        {
            if (target == null)
                throw new ArgumentNullException("target");

            // Setters run in list order. If two setters name the same property, the last one wins.
            foreach (PropertySetter setter in _propertySetters)
                ApplySetter(target, setter);
        }

        private static void ApplySetter(
            object target,
            PropertySetter setter)
        {
            // This relies on the descriptor and converted value that OnObjectCreated filled in. A
            // setter that was never deserialized has no descriptor.
            setter.AssociatedPropertyDescriptor.SetValue(target, setter.Value);
        }
        #endregion
    }
}
