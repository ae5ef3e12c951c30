namespace Valvavel.Core.Common.XmlMapper {
	using System;
	using System.ComponentModel;

	/// <summary>	
	/// Defines a ITypeDescriptorContext implementation designed for Xml Serializer usage.	
	/// </summary>	
	public class DeserializerTypeDescriptorContext : ITypeDescriptorContext {
		
		object _instance;
		IParsingContext _parsingContext;

		/// <summary>	
		/// The parsing context	
		/// </summary>	
		public IParsingContext IParsingContext {
			get { return _parsingContext; }
		}
			
		#region ITypeDescriptorContext Members

		public IContainer Container {
			get { return null; }
		}

		public object Instance {
			get { return _instance; }
		}

		public void OnComponentChanged() {}

		/// <summary>
		/// Returns false, so any caller asking leave to change the component is refused.
		/// </summary>
		public bool OnComponentChanging() { return false; }

		public PropertyDescriptor PropertyDescriptor {
			get { return null; }
		}

		#endregion

		#region IServiceProvider Members

		/// <summary>
		/// No services are offered; converters that need one from the context get null.
		/// </summary>
		public object GetService(Type serviceType) {
			return null;
		}
		#endregion

		/// <summary>	
		/// Default constructor	
		/// </summary>	
		/// <param name="instance">The instance (if any) that is created/modified</param>	
		/// <param name="parsingContext">The parsing context</param>	
		public DeserializerTypeDescriptorContext(object instance, IParsingContext parsingContext) {
			// The instance may be null, but the parsing context is required.
			if (parsingContext == null) {
				throw new ArgumentNullException("parsingContext");
			}
			_instance = instance;
			_parsingContext = parsingContext;
		}
	}
}
