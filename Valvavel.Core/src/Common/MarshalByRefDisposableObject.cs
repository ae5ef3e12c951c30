using System;

namespace Valvavel.Core.Common
{
   /// <summary>
   /// Every object that may be used remotely and have to care about correct disposing
   /// inherits from this class
   /// </summary>
   public abstract class MarshalByRefDisposableObject : MarshalByRefObject, IDisposable
   {
      private bool _disposed;

        /// <summary>
        /// Returns a boolean saying whether the object has been disposed or not.
        /// </summary>
        /// <value><c>true</c> if disposed;otherwise, <c>false</c>.</value>
      public bool Disposed { get { return _disposed; } }

      /// <summary>
      /// The finalizer runs only if Dispose() was never completed. It passes false, so only
      /// unmanaged cleanup may run.
      /// </summary>
      ~MarshalByRefDisposableObject()
      {
         if (!_disposed)
            Dispose(false);
      }

        /// <summary>
        /// Call this method to dispose the current object. This method will call the
        /// protected method Dipose(true) which is described below.
        /// </summary>
      public void Dispose()
      {
         // A second Dispose() call does nothing.
         if (!_disposed)
         {
            Dispose(true);
            GC.SuppressFinalize(this);
            // The flag is set last. If Dispose(true) throws, the object stays not disposed and its
            // finalizer is not suppressed.
            _disposed = true;
         }
      }

        /// <summary>
        /// This method will be called from the public Dispose as well as from the Destructor.
        /// Impelement all required clean-up code insde the region where the disposing parameter is true.
        /// </summary>
        /// <param name="disposing">If true, the method has been called directly or indirectly by a user's 
        /// code, so managed and unmanaged resources can be disposed;
        /// if false the method has been called by the runtime from inside the destructor and you should not reference
        /// other objects which belongs to managed code, because the GC is responsible for the managed part.
        /// </param>
      protected virtual void Dispose(bool disposing)
      {
      }
   }
}
