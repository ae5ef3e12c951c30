/*
 * Declares receiving a created component together with its object name.
 */
namespace Valvavel.Core.Common.XmlMapper
{
	public interface IComponentConnector
	{
		void Connect(string objectName, object createdComponent);
	}
}
