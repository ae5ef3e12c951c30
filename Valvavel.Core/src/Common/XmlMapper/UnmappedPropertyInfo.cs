namespace Valvavel.Core.Common.XmlMapper
{
	/// <summary>
	/// Provides an area to hold unmapped property information.
	/// </summary>
	public class UnmappedPropertyInfo
	{
		#region Fields (3) 

		private object _relatedObject;
		/// <summary>
		/// Holds the raw text because no mapping to a member was applied.
		/// </summary>
		private string _propertyValue;
		private IDataMember _dataMember;

		#endregion Fields 

		#region Properties (3) 

		/// <summary>
		/// The object.
		/// </summary>
		public object RelatedObject
		{
			get { return _relatedObject; }
			set { _relatedObject = value; }
		}

		/// <summary>
		/// Optional. Data member relating to the information.
		/// </summary>
		public IDataMember DataMember
		{
			get { return _dataMember; }
			set { _dataMember = value; }
		}


		/// <summary>
		/// The node inner text or attribute value.
		/// </summary>
		public string PropertyValue
		{
			get { return _propertyValue; }
			set { _propertyValue = value; }
		}

		#endregion Properties 
	}
}
