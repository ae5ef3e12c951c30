using System;

namespace Valvavel.Core.Atoms
{
	/// <summary>
	/// Provides the storage for atoms.
	/// </summary>
	public interface IAtomStorageProvider : IDisposable
	{
		#region Properties
		/// <summary>
		/// The root atom of the store; meant to be used between Open and Close.
		/// </summary>
		IAtom Atom { get; }
		#endregion

		#region Methods
		/// <summary>
		/// Loads or creates the store; Dispose also releases it.
		/// </summary>
		void Open();
		void Close();
		#endregion

	}
}
