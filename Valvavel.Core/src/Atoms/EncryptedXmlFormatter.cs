/*
 * Declares no members, so it behaves exactly like XmlAtomFormatter.
 */
namespace Valvavel.Core.Atoms
{
	class EncryptedXmlFormatter : XmlAtomFormatter
	{
	}
}
