/*
 * Plain name and source pair implementing IBinding; both values can be replaced later and are
 * stored without checks, so null is accepted.
 */
namespace Valvavel.Core.Presentation.UniversalDataBinding
{
	public class DefaultBinding : IBinding
	{
		public DefaultBinding(string name, object source)
		{
			_name = name;
			_source = source;
		}

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		public object Source
		{
			get
			{
				return _source;
			}
			set
			{
				_source = value;
			}
		}

		private string _name;
		private object _source;
	}
}
