/*
 * Base for classes that release resources: Dispose runs the virtual Dispose(true) once and
 * suppresses finalization, the finalizer runs Dispose(false) only if Dispose never ran, and
 * CheckIfObjectIsDisposed throws afterwards.
 */
using System;

namespace Valvavel.Core.Common
{
	public abstract class DisposableObject : IDisposable
	{
		private Boolean _disposed;

		protected DisposableObject()
		{
		}

		~DisposableObject()
		{
			if (_disposed == false)
				this.Dispose(false);
		}

		public Boolean Disposed
		{
			get { return _disposed; }
		}

		public void Dispose()
		{
			if (_disposed == false)
			{
				this.Dispose(true);
				GC.SuppressFinalize(this);
				_disposed = true;
			}
		}

		protected void CheckIfObjectIsDisposed()
		{
			if (_disposed == true)
			{
				throw new ObjectDisposedException(GetType().ToString());
			}
		}

		protected virtual void Dispose(Boolean disposing)
		{
		}
	}
}
