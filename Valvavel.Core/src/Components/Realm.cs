/*
 * Keeps one instance per interface type in a lock-guarded dictionary, reachable through a shared
 * static default or through separately created realms. Registration rejects null instances,
 * non-interface keys and duplicates; lookup either throws or reports failure through a bool.
 */
using System;
using System.Collections.Generic;

namespace Valvavel.Core.Components
{
	public class Realm : IRealm
	{
		private static readonly Realm _defaultInstance = new Realm();

		public static IRealm Default
		{
			get
			{
				return _defaultInstance;
			}
		}

		/// <summary>
		/// Keyed by the exact interface type T, and also the lock object for every read and write.
		/// </summary>
		private Dictionary<Type, Object> _kernelRegistry = new Dictionary<Type, Object>();



		public void RegisterKernel<T>(T instance) where T : class
		{
			if (instance is null)
			{
				throw new ArgumentNullException(nameof(instance));
			}

			// The key is the type argument, not instance.GetType(), so an object registered as
			// IFoo is found only through IFoo.
			Type _TKey = typeof(T);
			if (!_TKey.IsInterface)
			{
				throw new ArgumentException("Typeparameter T must be an interface type.");
			}

			lock (_kernelRegistry)
			{
				// Duplicates throw rather than overwrite; revoke first to replace an instance.
				if (_kernelRegistry.ContainsKey(_TKey))
				{
					throw new ArgumentException($"An instance of type '{_TKey.AssemblyQualifiedName}' already exists");
				}

				_kernelRegistry.Add(_TKey, instance);
			}
		}


		public void RevokeKernelRegistration<T>() where T : class
		{
			Type _TKey = typeof(T);
			if (!_TKey.IsInterface)
			{
				throw new ArgumentException("Typeparameter T must be an interface type.");
			}

			lock (_kernelRegistry)
			{
				if (!_kernelRegistry.Remove(_TKey))
				{
					throw new KeyNotFoundException($"Type '{_TKey.AssemblyQualifiedName}' not registered");
				}
			}
		}


		public T GetKernel<T>() where T : class
		{
			Type _TKey = typeof(T);
			if (!_TKey.IsInterface)
			{
				throw new ArgumentException("Typeparameter T must be an interface type.");
			}

			lock (_kernelRegistry)
			{
				if (!_kernelRegistry.TryGetValue(key: _TKey, value: out Object instance))
				{
					throw new KeyNotFoundException($"Type '{_TKey.AssemblyQualifiedName}' not registered");
				}

				// This cast cannot fail, because RegisterKernel stored the value under typeof(T)
				// as a T.
				return (T)instance;
			}
		}


		public bool TryGetKernel<T>(out T instance) where T : class
		{
			Type _TKey = typeof(T);
			if (!_TKey.IsInterface)
			{
				throw new ArgumentException("Typeparameter T must be an interface type.");
			}

			lock (_kernelRegistry)
			{
				if (!_kernelRegistry.TryGetValue(key: _TKey, value: out Object storedInstance))
				{
					instance = default(T);
					return false;
				}

				instance = (T)storedInstance;
				return true;
			}
		}

	}
}
