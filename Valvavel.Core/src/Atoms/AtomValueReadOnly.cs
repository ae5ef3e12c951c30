using System;

namespace Valvavel.Core.Atoms
{
	/// <summary>
	/// Represents a read only atom value.
	/// </summary>
	/// <typeparam name="T">The type of the atom value.</typeparam>
	[Serializable]
	public class AtomValueReadOnly<T> : AtomValue<T>
	{
		/// <summary>
		/// This constant is never read; the constructors pass ReadOnly themselves.
		/// </summary>
		private const AccessModifier _atomValueAccessModifier = AccessModifier.ReadOnly;

		/// <summary>
		/// Initializes a new instance of the <see cref="AtomValueReadOnly&lt;T&gt;"/> class.
		/// </summary>
		/// <param name="value">The value.</param>
		public AtomValueReadOnly(T value)
			: base(value, AccessModifier.ReadOnly)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AtomValueReadOnly&lt;T&gt;"/> class.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="parent">The parent atom.</param>
		public AtomValueReadOnly(T value, IAtom parent)
			: base(value, parent, AccessModifier.ReadOnly)
		{
		}

		/// <summary>
		/// Casts the passed value to a <see cref="AtomValue&lt;T&gt;"/> instance.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>The <see cref="AtomValue&lt;T&gt;"/> instance that presents the value.</returns>
		public static AtomValueReadOnly<T> FromT(T value)
		{
			// Unlike AtomValue<T>.FromT, this returns a value whose setter throws
			// NotSupportedException.
			return new AtomValueReadOnly<T>(value);
		}

		/// <summary>
		/// Casts the passed value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>The read only atom value that presents the value.</returns>
		public static explicit operator AtomValueReadOnly<T>(T value)
		{
			// Explicit so a T is not silently turned into a read only value where an AtomValue<T>
			// was wanted.
			return new AtomValueReadOnly<T>(value);
		}
	}

}
