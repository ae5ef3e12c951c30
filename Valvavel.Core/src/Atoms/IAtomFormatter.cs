/*
 * Declares reading an IAtom from a stream and writing one to a stream.
 */
using System.IO;

namespace Valvavel.Core.Atoms
{
	public interface IAtomFormatter
	{
		IAtom Deserialize(Stream inputStream);
		void Serialize(Stream outputStream, IAtom atom);
	}
}
