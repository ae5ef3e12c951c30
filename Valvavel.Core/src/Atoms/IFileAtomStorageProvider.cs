using System.IO;

namespace Valvavel.Core.Atoms
{
	/// <summary>
	/// Provides a file storage for atom based datastore.
	/// </summary>
	public interface IFileAtomStorageProvider : IAtomStorageProvider
	{
		#region Properties

		/// <summary>
		/// Gets the file name.
		/// </summary>
		/// <value>The name of the file that<br /> is used to
		/// store data of the specified atom.</value>
		string FileName { get; }
		#endregion

		#region Methods
		/// <summary>
		/// Opens the specified file for read and write access.
		/// </summary>
		/// <param name="fileName">The name of the file to open.</param>
		void Open(string fileName);

		/// <summary>
		/// Opens the specified file in the specified <see cref="FileMode"/>
		/// for read and write access.
		/// </summary>
		/// <param name="fileName">The name of the file to open or create.</param>
		/// <param name="fileMode">One of the <see cref="FileMode"/> values, that
		/// determines how the file should be handled if it does already exist.</param>
		void Open(string fileName, FileMode fileMode);

		#endregion

	}
}
