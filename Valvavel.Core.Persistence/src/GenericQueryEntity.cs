/*
 * Holds one result row as an object array and lets callers read it by field descriptor through a
 * name-to-position map, or by raw position.
 */
using System.Collections.Generic;

namespace Valvavel.Core.Persistence
{
	public class GenericQueryEntity : IGenericQueryEntity
	{
		private readonly object[] _values;
		private readonly IDictionary<string,int> _memberNameToArrayIndex;
		private readonly IEntityContext _context;

		public GenericQueryEntity(IEntityContext context, IDictionary<string,int> memberNameToArrayIndex, object[] values)
		{
			_memberNameToArrayIndex = memberNameToArrayIndex;
			_values = values;
			_context = context;
		}

		#region IQueryEntity Members

		public IDictionary<string, int> MemberNameToArrayIndex
		{
			get { return _memberNameToArrayIndex; }
		}


		public object this[IFieldInfo fieldInfo]
		{
			get
			{
                try
                {
                    string name = fieldInfo.FullMemberName;

                    // The key is the field's FullMemberName; for a FieldInfo with parent type
                    // Order and member Id that is "ORDER_ID", which must match a key in the map
                    // exactly.
                    return _values[_memberNameToArrayIndex[name]];
                }
                catch (KeyNotFoundException)
                {
                    // A name missing from the map yields null, which callers cannot tell apart
                    // from a null value; a map entry pointing past the array still throws.
                    return null;
                }
			}
		}

        public object this[int propertyPosition]
        {
            get
            {
                return _values[propertyPosition];
            }
        }

        public IEnumerable<string> Members
        {
            get
            {
                foreach (var member in _memberNameToArrayIndex)
                {
                    yield return member.Key;
                }
            }
        }

		public int NumberOfProperties
		{
			get { return _memberNameToArrayIndex.Count; }
		}

		#endregion

		#region IEntity Members


		public IEntityContext Context
		{
			get { return _context;}
		}

		#endregion
	}
}
