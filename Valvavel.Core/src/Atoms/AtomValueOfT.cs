using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;

namespace Valvavel.Core.Atoms
{
	/// <summary>
	/// Represents a generic atom value.
	/// </summary>
	/// <typeparam name="T">The type of the atom value.</typeparam>
	[Serializable]
	[DebuggerDisplay("Key = {Key}; HasValue = {HasValue}; Value = {GetValueOrDefault()};")]
	public class AtomValue<T> : AtomValue
	{
		#region Fields

		/// <summary>
		/// For a value whose state is NotSet this holds default(T), because a reset clears it.
		/// </summary>
		private T _value;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AtomValue"/> class.
		/// </summary>
		public AtomValue() : this(default(T), null, ValueState.NotSet, AccessModifier.ReadWritable)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AtomValue"/> class.
		/// </summary>
		/// <param name="parent">The parent.</param>
		public AtomValue(IAtom parent) : this(default(T), parent, ValueState.NotSet, AccessModifier.ReadWritable)
		{

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AtomValue"/> class.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <param name="accessModifier">The access modifier.</param>
		public AtomValue(IAtom parent, AccessModifier accessModifier) : this(default(T), parent, ValueState.NotSet, accessModifier)
		{

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AtomValue"/> class.
		/// </summary>
		/// <param name="value">The value.</param>
		public AtomValue(T value) : this(value, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AtomValue"/> class.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="accessModifier">The access modifier.</param>
		public AtomValue(T value, AccessModifier accessModifier) : this(value, null, accessModifier)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AtomValue"/> class.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="parent">The parent.</param>
		public AtomValue(T value, IAtom parent) : this(value, parent, ValueState.Set, AccessModifier.ReadWritable)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AtomValue"/> class.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="parent">The parent.</param>
		/// <param name="accessModifier">The access modifier.</param>
		public AtomValue(T value, IAtom parent, AccessModifier accessModifier) : this(value, parent, ValueState.Set, accessModifier)
		{

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AtomValue"/> class.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="parent">The parent.</param>
		/// <param name="hasValue">State of the value.</param>
		/// <param name="accessModifier">The access modifier.</param>
		private AtomValue(T value, IAtom parent, ValueState hasValue, AccessModifier accessModifier)
			: base(parent, (!typeof(T).IsValueType && Equals(value, null)) ? ValueState.None : hasValue, accessModifier)
		{
			// A null reference value is stored as given with state None, and ValueT still returns
			// it because only NotSet throws.
			_value = value;
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// Gets or sets the unboxed value of the <see cref="AtomValue"/> to the type
		/// defined in <see cref="ValueType"/>.
		/// </summary>
		/// <value>The unboxed value of the <see cref="AtomValue"/>.</value>
		public override object Value
		{
			get
			{
				return ValueT;
			}

			set
			{
				// A value of the wrong type throws InvalidCastException; null unboxed to a value
				// type T throws NullReferenceException.
				ValueT = (T)value;
			}
		}

		/// <summary>
		/// Gets or sets the value of the <see cref="AtomValue"/> as the specified type
		/// defined in <typeparamref name="T"/>.
		/// </summary>
		/// <value>The value of the <see cref="AtomValue"/> as the specified type
		/// defined in <typeparamref name="T"/>.</value>
		public T ValueT
		{
			get
			{
				// None still returns the field, so a null reference value reads back as null
				// instead of throwing.
				if (HasValue == ValueState.NotSet)
				{
					throw new InvalidOperationException("Atom value has no value! Use GetValueOrDefault() or check HasValue before accessing it.");
				}
				else
				{
					return _value;
				}
			}

			set
			{
				// The check comes first so a rejected write changes neither the state nor the
				// value.
				if (IsReadOnly)
				{
					throw new NotSupportedException("AtomIsReadOnly");
				}

				// The state is set before the value, so writing default(T) still leaves the value
				// in state Set and not NotSet.
				HasValue = ValueState.Set;
				_value = value;
			}
		}

		/// <summary>
		/// Gets the type of stored value inside this <see cref="AtomValue"/> class.
		/// </summary>
		/// <value>The type of value that is stored in this <see cref="AtomValue"/> class.</value>
		public override Type ValueType
		{
			get
			{
				return typeof(T);
			}
		}
		#endregion

		#region Implicit Operators

		/// <summary>
		/// Performs an implicit conversion from the specified <typeparamref name="T"/> value to an instance of type <see cref="AtomValue&lt;T&gt;" />.
		/// </summary>
		/// <param name="value">An instance of type <typeparamref name="T"/>.</param>
		/// <returns>The <see cref="AtomValue&lt;T&gt;"/> instance that presents the value.</returns>
		public static implicit operator AtomValue<T>(T value)
		{
			// Converting a null reference T gives a value in state None.
			return new AtomValue<T>(value);
		}

		/// <summary>
		/// Performs an implicit conversion from an instance of type <see cref="AtomValue&lt;T&gt;"/> to the specified <typeparamref name="T"/> value.
		/// </summary>
		/// <param name="safeAtom">An instance of type <see cref="AtomValue&lt;T&gt;"/>.</param>
		/// <returns>The value represented by the specified <see cref="AtomValue&lt;T&gt;"/> instance.</returns>
		public static implicit operator T(AtomValue<T> safeAtom)
		{
			// A null safeAtom throws NullReferenceException here, unlike the base class
			// conversions, which throw ArgumentNullException.
			return safeAtom.ValueT;
		}

		/// <summary>
		/// Converts the passed value to a <see cref="AtomValue&lt;T&gt;"/> instance.
		/// </summary>
		/// <param name="value">An instance of type <typeparamref name="T"/>.</param>
		/// <returns>The <see cref="AtomValue&lt;T&gt;"/> instance that presents the value.</returns>
		public static AtomValue<T> FromT(T value)
		{
			return new AtomValue<T>(value);
		}
		#endregion

		#region Operators

		/// <summary>
		/// Checks whether two <see cref="AtomValue&lt;T&gt;"/> instances are equal.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns><c>true</c> if the values of <paramref name="left"/> and <paramref name="right"/> are equal,
		/// <c>false</c> otherwise.</returns>
		public static bool operator ==(AtomValue<T> left, AtomValue<T> right)
		{
			// Both operands must be AtomValue<T> at compile time; otherwise the base class
			// operator is picked, with the same result.
			return Equals(left, right);
		}

		/// <summary>
		/// Checks whether two <see cref="AtomValue&lt;T&gt;"/> instances are not equal.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns><c>true</c> if the values of <paramref name="left"/> and <paramref name="right"/> are not equal,
		/// <c>false</c> otherwise.</returns>
		public static bool operator !=(AtomValue<T> left, AtomValue<T> right)
		{
			return !Equals(left, right);
		}

		#region Equality Operators

		/// <summary>
		/// Checks whether two instances have the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values and types are equal, false otherwise.</returns>
		public static bool operator ==(T left, AtomValue<T> right)
		{
			return TypeSafeEquals(left, right);
		}

		/// <summary>
		/// Checks whether two instances have not the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values or types are not equal, false otherwise.</returns>
		public static bool operator !=(T left, AtomValue<T> right)
		{
			// Return the inverse of ==.
			return !TypeSafeEquals(left, right);
		}

		/// <summary>
		/// Checks whether two instances have the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values and types are equal, false otherwise.</returns>
		public static bool operator ==(AtomValue<T> left, T right)
		{
			return TypeSafeEquals(right, left);
		}

		/// <summary>
		/// Checks whether two instances have not the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values or types are not equal, false otherwise.</returns>
		public static bool operator !=(AtomValue<T> left, T right)
		{
			// Return the inverse of ==.
			return !TypeSafeEquals(right, left);
		}
		#endregion

		#endregion

		#region Methods

		/// <summary>
		/// Set the type T to it's default value.
		/// </summary>
		protected override void SetValueToDefault()
		{
			_value = default(T);
		}

		/// <summary>
		/// Converts the value stored inside this type to the specified
		/// type <typeparamref name="TReturn"/>.
		/// </summary>
		/// <typeparam name="TReturn">The target type.</typeparam>
		/// <returns>Returns the value casted to the specified type.</returns>
		/// <exception cref="InvalidCastException">If conversion to the specified
		/// type is not possible this exception is thrown.</exception>
		protected override TReturn ConvertTo<TReturn>()
		{
			// The converter is looked up from the stored value, not typeof(T); a null reference
			// value falls back to the converter for typeof(T).
			TypeConverter converter = ValueT != null ? TypeDescriptor.GetConverter(ValueT) : TypeDescriptor.GetConverter(typeof(T));

			if (converter != null)
			{
				// TypeConverter.ConvertTo is given no culture, so the current culture is used, and
				// the cast to TReturn throws if the converter returns another type.
				return (TReturn)converter.ConvertTo(ValueT, typeof(TReturn));

			}

			// Only reached if no converter is returned; a failure inside the converter raises
			// NotSupportedException instead of this exception.
			throw new InvalidCastException(string.Format(CultureInfo.InvariantCulture, "Unable to cast from type '{0}' to '{1}'", typeof(T), typeof(TReturn)));
		}

		/// <summary>
		/// Retrieves the value inside this <see cref="AtomValue"/> instance,
		/// if this instance has no value the default for the specified type of this
		/// instance is returned.
		/// </summary>
		/// <returns>The value contained inside this <see cref="AtomValue"/> instance,
		/// or if it has none, the default for the underlying type.</returns>
		public override object GetValueOrDefault()
		{
			return GetValueTOrDefault();
		}

		/// <summary>
		/// Retrieves the value inside this <see cref="AtomValue&lt;T&gt;"/> instance,
		/// if this<see cref="AtomValue&lt;T&gt;"/> instance has no value the default for the specified type of this
		/// instance is returned.
		/// </summary>
		/// <returns>The value contained inside this <see cref="AtomValue&lt;T&gt;"/> instance,
		/// or if it has none, the default for the underlying type.</returns>
		public T GetValueTOrDefault()
		{
			// Only NotSet falls back to the default; None and Set both return the stored field,
			// which may be null.
			if (HasValue != ValueState.NotSet)
			{
				return ValueT;
			}

			return default(T);
		}

		/// <summary>
		/// Checks if the <paramref name="obj"/> is of type <typeparamref name="T"/>
		/// and both values are equal to each other.
		/// </summary>
		/// <param name="obj">The value to compare to.</param>
		/// <returns><c>true</c> if the values and type are equal to each other, <c>false</c> otherwise.</returns>
		public override bool Equals(object obj)
		{
			return CheckEquality(obj);
		}

		/// <summary>
		/// Computes the hash code for this instance.
		/// </summary>
		/// <returns>Returns the hash code of the unboxed value of this <see cref="AtomValue"/> instance.</returns>
		public override int GetHashCode()
		{
			return CreateHashCode();
		}
		#endregion
	}
}
