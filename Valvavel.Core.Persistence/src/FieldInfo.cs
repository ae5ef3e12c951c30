using System;
using System.Globalization;
using System.Collections.Generic;
using System.Diagnostics;

namespace Valvavel.Core.Persistence
{
	/// <summary>
	/// Provides access to the <see cref="FullMemberName"/> and the <see cref="MemberName"/> of a member.
	/// </summary>
	/// <example>
	/// FieldInfo.Fields.MemberName, FieldInfo.Fields.FullMemberName
	/// </example>
    [DebuggerDisplay("MemberName = {MemberName}")]
	public sealed class FieldInfo : IFieldInfo
	{
		#region Fields.

		
		/// <summary>
		/// Provides access to the member names of a member of the <see cref="FieldInfo"/> class.
		/// </summary>

		public sealed class Fields
		{
			/// <summary>
			/// Only static descriptors are exposed, so the class is never instantiated.
			/// </summary>
			private Fields() { }
			#region Fields.

			static readonly IFieldInfo _fullMemberName = new FieldInfo(typeof(FieldInfo), "FullMemberName");
			static readonly IFieldInfo _memberName = new FieldInfo(typeof(FieldInfo), "MemberName");
			/// <summary>
			/// Order is MemberName first, then FullMemberName, which is the order All yields.
			/// </summary>
			static readonly IFieldInfo[] _all = new IFieldInfo[]{ _memberName, _fullMemberName  };

			
			#endregion Fields.

			#region Properties.


			public static IFieldInfo MemberName { get { return _memberName; } }

			/// <summary>
			/// Gets the full member name information.
			/// </summary>
			/// <value>The full member name information.</value>
			public static IFieldInfo FullMemberName { get { return _fullMemberName; } }

			/// <summary>
			/// Gets all member names.
			/// </summary>
			/// <value>All member names.</value>
			public static IEnumerable<IFieldInfo> All { get { return _all; } }
			#endregion Properties.
		}
		private readonly string _memberName;
		private readonly Type _parentType;
		#endregion Fields.

		#region Construction

		/// <summary>
		/// Creates a new instance of this <see cref="FieldInfo"/> class.
		/// </summary>
		/// <param name="parentType">Type of the parent.</param>
		/// <param name="memberName">The member name.</param>
        public FieldInfo(Type parentType, string memberName)
		{
		    _parentType = parentType;
			_memberName = memberName;

		}
		#endregion Constructor.

		#region Properties.

        /// <summary>
        /// Throws if the instance was built with a null parent type.
        /// </summary>
        public string ParentTypeName { get { return _parentType.Name; } }

        public Type ParentType { get { return _parentType; } }
		#region IMemberInfo Members

		#region MemberName

		/// <summary>
		/// Gets the name of the member.
		/// </summary>
		/// <value>The name of the member.</value>
		public string MemberName
		{
			get { return _memberName; }
		}

		#endregion MemberName

		#region FullMemberName

		/// <summary>
		/// Gets the full name of the member.
		/// </summary>
		/// <value>The name of the member.</value>
		public string FullMemberName
		{
            // Key used to find a column in query results: both parts are upper-cased with the
            // invariant culture and joined by an underscore, so parent type Order and member id
            // give "ORDER_ID".
            get { return string.Format(CultureInfo.InvariantCulture, "{0}_{1}", ParentTypeName.ToUpper(CultureInfo.InvariantCulture), MemberName.ToUpper(CultureInfo.InvariantCulture)); }
		}
		#endregion FullMemberName

		#endregion IMemberInfo Members

		#endregion Properties.

	}
}
