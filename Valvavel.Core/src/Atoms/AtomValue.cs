using System;
using System.ComponentModel;
using System.Diagnostics;

namespace Valvavel.Core.Atoms
{
	/// <summary>
	/// Represents the abstract class for a atom value.
	/// </summary>
	[Serializable]
	[DebuggerDisplay("Key = {Key}; HasValue = {HasValue}; Value = {GetValueOrDefault()};")]
	public abstract class AtomValue
	{
		#region Fields

		/// <summary>
		/// Key and Parent stay mutable after construction so an owning atom can attach and rename
		/// the value; the access modifier is fixed once set.
		/// </summary>
		private string _key;
		private IAtom _parent;
		/// <summary>
		/// Holds None for a null reference value, Set once a value is assigned, and NotSet after a
		/// reset; only NotSet makes ValueT throw.
		/// </summary>
		private ValueState _hasValue;
		private readonly AccessModifier _accessModifier;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AtomValue"/> class.
		/// </summary>
		/// <param name="parent">The parent atom.</param>
		/// <param name="hasValue">The state of the value.</param>
		/// <param name="accessModifier">The access modifier.</param>
		protected AtomValue(IAtom parent, ValueState hasValue, AccessModifier accessModifier)
		{
			// Parent may be null here; the sibling indexer then throws InvalidOperationException
			// instead of passing the lookup on.
			_parent = parent;
			_hasValue = hasValue;
			_accessModifier = accessModifier;
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// Gets or sets the unboxed value of the <see cref="AtomValue"/> to the type
		/// defined in <see cref="ValueType"/>.
		/// </summary>
		/// <value>The unboxed value of the <see cref="AtomValue"/>.</value>
		public abstract object Value { get; set; }

		/// <summary>
		/// Gets the type of stored value inside this <see cref="AtomValue"/> class.
		/// </summary>
		/// <value>The type of value that is stored in this <see cref="AtomValue"/> class.</value>
		public abstract Type ValueType { get; }

		/// <summary>
		/// Gets or sets the state of the value. Setting it to <see cref="ValueState.NotSet"/>
		/// resets the stored value to its default.
		/// </summary>
		/// <value>One value of <see cref="ValueState"/>.</value>
		public ValueState HasValue
		{
			get
			{
				return _hasValue;
			}

			set
			{
				// Resetting clears the stored value before the state changes, so a later
				// GetValueOrDefault returns default(T) and not the old value.
				if (value == ValueState.NotSet)
				{
					// This runs even on a read only value, because the reset writes the field
					// directly and skips the IsReadOnly check in ValueT.
					SetValueToDefault();
				}

				// Any state can be assigned directly, including Set with no value ever given, in
				// which case ValueT returns whatever the field holds.
				_hasValue = value;
			}
		}

		/// <summary>
		/// Gets or sets the value of the sibling atom with the specified key in the parent atom.
		/// </summary>
		/// <param name="key">The key of the atom.</param>
		/// <returns>The value of the atom with the specified <paramref name="key"/>.</returns>
		public AtomValue this[string key]
		{
			get
			{
				// A detached value has no siblings to look up, so both accessors refuse rather
				// than return null.
				if (Parent == null)
				{
					throw new InvalidOperationException("ParentIsNull");
				}

				// The lookup goes to the parent, so the key names a sibling of this value, not a
				// child of it.
				return Parent[key];
			}

			set
			{
				if (Parent == null)
				{
					throw new InvalidOperationException("ParentIsNull");
				}

				// The parent decides whether the assignment is accepted; this value's own access
				// modifier is not checked.
				Parent[key] = value;
			}
		}

		/// <summary>
		/// Gets or sets the parent atom.
		/// </summary>
		/// <value>The parent atom.</value>
		public IAtom Parent
		{
			get
			{
				return _parent;
			}

			set
			{
				_parent = value;
			}
		}

		/// <summary>
		/// Gets or sets the key.
		/// </summary>
		/// <value>The key.</value>
		public string Key
		{
			get
			{
				return _key;
			}

			set
			{
				_key = value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this value is read only.
		/// </summary>
		/// <value><c>true</c> if this value is read only; otherwise, <c>false</c>.</value>
		public bool IsReadOnly
		{
			get
			{
				// Only ReadOnly counts; ReadWritable and any other enum value are treated as
				// writable.
				return AccessModifier == AccessModifier.ReadOnly;
			}
		}

		/// <summary>
		/// Gets the access modifier.
		/// </summary>
		/// <value>The access modifier.</value>
		public AccessModifier AccessModifier
		{
			get
			{
				return _accessModifier;
			}
		}

		#endregion Properties

		#region Factory Methods

		/// <summary>
		/// Creates a read only atom value.
		/// </summary>
		/// <typeparam name="T">The type of the value.</typeparam>
		/// <param name="value">The value.</param>
		/// <returns>A read only <see cref="AtomValue"/> with the specified value.</returns>
		public static AtomValue ReadOnly<T>(T value)
		{
			// This builds an AtomValue<T> with the ReadOnly modifier, not an AtomValueReadOnly<T>,
			// so a type check against the read only class fails for it.
			return new AtomValue<T>(value, AccessModifier.ReadOnly);
		}

		/// <summary>
		/// Creates a read only atom value.
		/// </summary>
		/// <typeparam name="T">The type of the value.</typeparam>
		/// <param name="value">The value.</param>
		/// <param name="parent">The parent atom.</param>
		/// <returns>A read only <see cref="AtomValue"/> with the specified value.</returns>
		public static AtomValue ReadOnly<T>(T value, IAtom parent)
		{
			return new AtomValue<T>(value, parent, AccessModifier.ReadOnly);
		}

		/// <summary>
		/// Creates an <see cref="AtomValue"/> from a <see cref="bool"/> value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A new <see cref="AtomValue"/> instance.</returns>
		public static AtomValue FromBool(bool value)
		{
			// Each From method returns a writable value with state Set and no parent.
			return AtomValue<bool>.FromT(value);
		}

		/// <summary>
		/// Creates an <see cref="AtomValue"/> from a <see cref="byte"/> value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A new <see cref="AtomValue"/> instance.</returns>
		public static AtomValue FromByte(byte value)
		{
			return AtomValue<byte>.FromT(value);
		}

		/// <summary>
		/// Creates an <see cref="AtomValue"/> from a <see cref="char"/> value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A new <see cref="AtomValue"/> instance.</returns>
		public static AtomValue FromChar(char value)
		{
			return AtomValue<char>.FromT(value);
		}

		/// <summary>
		/// Creates an <see cref="AtomValue"/> from a <see cref="DateTime"/> value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A new <see cref="AtomValue"/> instance.</returns>
		public static AtomValue FromDateTime(DateTime value)
		{
			return AtomValue<DateTime>.FromT(value);
		}

		/// <summary>
		/// Creates an <see cref="AtomValue"/> from a <see cref="decimal"/> value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A new <see cref="AtomValue"/> instance.</returns>
		public static AtomValue FromDecimal(decimal value)
		{
			return AtomValue<decimal>.FromT(value);
		}

		/// <summary>
		/// Creates an <see cref="AtomValue"/> from a <see cref="double"/> value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A new <see cref="AtomValue"/> instance.</returns>
		public static AtomValue FromDouble(double value)
		{
			return AtomValue<double>.FromT(value);
		}

		/// <summary>
		/// Creates an <see cref="AtomValue"/> from a <see cref="float"/> value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A new <see cref="AtomValue"/> instance.</returns>
		public static AtomValue FromFloat(float value)
		{
			return AtomValue<float>.FromT(value);
		}

		/// <summary>
		/// Creates an <see cref="AtomValue"/> from a <see cref="int"/> value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A new <see cref="AtomValue"/> instance.</returns>
		public static AtomValue FromInt(int value)
		{
			return AtomValue<int>.FromT(value);
		}

		/// <summary>
		/// Creates an <see cref="AtomValue"/> from a <see cref="short"/> value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A new <see cref="AtomValue"/> instance.</returns>
		public static AtomValue FromShort(short value)
		{
			return AtomValue<short>.FromT(value);
		}

		/// <summary>
		/// Creates an <see cref="AtomValue"/> from a <see cref="string"/> value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A new <see cref="AtomValue"/> instance.</returns>
		public static AtomValue FromString(string value)
		{
			// A null string gives state None instead of Set, because the private constructor maps
			// null references to None.
			return AtomValue<string>.FromT(value);
		}

		/// <summary>
		/// Creates an <see cref="AtomValue"/> from a <see cref="Version"/> value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A new <see cref="AtomValue"/> instance.</returns>
		public static AtomValue FromVersion(Version value)
		{
			// A null Version also gives state None, since Version is a reference type.
			return AtomValue<Version>.FromT(value);
		}

		/// <summary>
		/// Creates an <see cref="AtomValue"/> from a <see cref="Guid"/> value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A new <see cref="AtomValue"/> instance.</returns>
		public static AtomValue FromGuid(Guid value)
		{
			return AtomValue<Guid>.FromT(value);
		}

		#endregion Factory Methods

		#region Implicit Operators

		#region Unsigned Types

		/// <summary>
		/// Performs an implicit conversion from a <see cref="byte"/> value to an <see cref="AtomValue"/>.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A new <see cref="AtomValue"/> instance with the specified <see cref="byte">value</see>.</returns>
		public static implicit operator AtomValue(byte value)
		{
			// Each implicit conversion creates a new detached, writable value; nothing is shared
			// with an existing atom.
			return new AtomValue<byte>(value);
		}

		/// <summary>
		/// Performs an implicit conversion from a <see cref="sbyte"/> value to an <see cref="AtomValue"/>.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A new <see cref="AtomValue"/> instance with the specified <see cref="sbyte">value</see>.</returns>
		[CLSCompliant(false)]
		public static implicit operator AtomValue(sbyte value)
		{
			return new AtomValue<sbyte>(value);
		}

		/// <summary>
		/// Performs an implicit conversion from a <see cref="char"/> value to an <see cref="AtomValue"/>.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A new <see cref="AtomValue"/> instance with the specified <see cref="char">value</see>.</returns>
		public static implicit operator AtomValue(char value)
		{
			return new AtomValue<char>(value);
		}

		/// <summary>
		/// Performs an implicit conversion from a <see cref="string"/> value to an <see cref="AtomValue"/>.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A new <see cref="AtomValue"/> instance with the specified <see cref="string">value</see>.</returns>
		public static implicit operator AtomValue(string value)
		{
			// Assigning a null string literal to an AtomValue picks this overload and yields a
			// value in state None.
			return new AtomValue<string>(value);
		}

		/// <summary>
		/// Performs an implicit conversion from a <see cref="int"/> value to an <see cref="AtomValue"/>.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A new <see cref="AtomValue"/> instance with the specified <see cref="int">value</see>.</returns>
		public static implicit operator AtomValue(int value)
		{
			return new AtomValue<int>(value);
		}

		/// <summary>
		/// Performs an implicit conversion from a <see cref="uint"/> value to an <see cref="AtomValue"/>.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A new <see cref="AtomValue"/> instance with the specified <see cref="uint">value</see>.</returns>
		[CLSCompliant(false)]
		public static implicit operator AtomValue(uint value)
		{
			return new AtomValue<uint>(value);
		}

		/// <summary>
		/// Performs an implicit conversion from a <see cref="short"/> value to an <see cref="AtomValue"/>.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A new <see cref="AtomValue"/> instance with the specified <see cref="short">value</see>.</returns>
		public static implicit operator AtomValue(short value)
		{
			return new AtomValue<short>(value);
		}

		/// <summary>
		/// Performs an implicit conversion from a <see cref="ushort"/> value to an <see cref="AtomValue"/>.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A new <see cref="AtomValue"/> instance with the specified <see cref="ushort">value</see>.</returns>
		[CLSCompliant(false)]
		public static implicit operator AtomValue(ushort value)
		{
			return new AtomValue<ushort>(value);
		}

		/// <summary>
		/// Performs an implicit conversion from a <see cref="long"/> value to an <see cref="AtomValue"/>.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A new <see cref="AtomValue"/> instance with the specified <see cref="long">value</see>.</returns>
		public static implicit operator AtomValue(long value)
		{
			return new AtomValue<long>(value);
		}

		/// <summary>
		/// Performs an implicit conversion from a <see cref="ulong"/> value to an <see cref="AtomValue"/>.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A new <see cref="AtomValue"/> instance with the specified <see cref="ulong">value</see>.</returns>
		[CLSCompliant(false)]
		public static implicit operator AtomValue(ulong value)
		{
			return new AtomValue<ulong>(value);
		}

		/// <summary>
		/// Performs an implicit conversion from a <see cref="decimal"/> value to an <see cref="AtomValue"/>.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A new <see cref="AtomValue"/> instance with the specified <see cref="decimal">value</see>.</returns>
		public static implicit operator AtomValue(decimal value)
		{
			return new AtomValue<decimal>(value);
		}

		/// <summary>
		/// Performs an implicit conversion from a <see cref="double"/> value to an <see cref="AtomValue"/>.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A new <see cref="AtomValue"/> instance with the specified <see cref="double">value</see>.</returns>
		public static implicit operator AtomValue(double value)
		{
			return new AtomValue<double>(value);
		}

		/// <summary>
		/// Performs an implicit conversion from a <see cref="float"/> value to an <see cref="AtomValue"/>.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A new <see cref="AtomValue"/> instance with the specified <see cref="float">value</see>.</returns>
		public static implicit operator AtomValue(float value)
		{
			return new AtomValue<float>(value);
		}

		#endregion

		/// <summary>
		/// Performs an implicit conversion from a <see cref="bool"/> value to an <see cref="AtomValue"/>.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A new <see cref="AtomValue"/> instance with the specified <see cref="bool">value</see>.</returns>
		public static implicit operator AtomValue(bool value)
		{
			return new AtomValue<bool>(value);
		}

		/// <summary>
		/// Performs an implicit conversion from a <see cref="System.DateTime"/> value to an <see cref="AtomValue"/>.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A new <see cref="AtomValue"/> instance with the specified <see cref="System.DateTime">value</see>.</returns>
		public static implicit operator AtomValue(DateTime value)
		{
			return new AtomValue<DateTime>(value);
		}

		/// <summary>
		/// Performs an implicit conversion from a <see cref="System.Version"/> value to an <see cref="AtomValue"/>.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A new <see cref="AtomValue"/> instance with the specified <see cref="System.Version">value</see>.</returns>
		public static implicit operator AtomValue(Version value)
		{
			return new AtomValue<Version>(value);
		}

		/// <summary>
		/// Performs an implicit conversion from a <see cref="System.Guid"/> value to an <see cref="AtomValue"/>.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>An aton with the specified type of <see cref="System.Guid">value</see>.</returns>
		public static implicit operator AtomValue(Guid value)
		{
			return new AtomValue<Guid>(value);
		}

		/// <summary>
		/// Performs an implicit conversion from an <see cref="AtomValue"/> value to a <see cref="byte"/>.
		/// </summary>
		/// <param name="atomValue">The atom value.</param>
		/// <returns>A <see cref="byte"/> instance with the unboxed value of the <see cref="AtomValue"/>
		/// instance.</returns>
		public static implicit operator byte(AtomValue atomValue)
		{
			// Each outgoing conversion calls ImplicitOperator, which throws on a null AtomValue
			// instead of returning a default.
			return ImplicitOperator<byte>(atomValue);
		}

		#region Unsigned Types

		/// <summary>
		/// Performs an implicit conversion from an <see cref="AtomValue"/> value to a <see cref="sbyte"/>.
		/// </summary>
		/// <param name="atomValue">The atom value.</param>
		/// <returns>A <see cref="sbyte"/> instance with the unboxed value of the <see cref="AtomValue"/>
		/// instance.</returns>
		[CLSCompliant(false)]
		public static implicit operator sbyte(AtomValue atomValue)
		{
			return ImplicitOperator<sbyte>(atomValue);
		}

		/// <summary>
		/// Performs an implicit conversion from an <see cref="AtomValue"/> value to a <see cref="char"/>.
		/// </summary>
		/// <param name="atomValue">The atom value.</param>
		/// <returns>A <see cref="char"/> instance with the unboxed value of the <see cref="AtomValue"/>
		/// instance.</returns>
		public static implicit operator char(AtomValue atomValue)
		{
			return ImplicitOperator<char>(atomValue);
		}

		/// <summary>
		/// Performs an implicit conversion from an <see cref="AtomValue"/> value to a <see cref="string"/>.
		/// </summary>
		/// <param name="atomValue">The atom value.</param>
		/// <returns>A <see cref="string"/> instance with the unboxed value of the <see cref="AtomValue"/>
		/// instance.</returns>
		public static implicit operator string(AtomValue atomValue)
		{
			// A null atom value throws here even though string could hold null.
			return ImplicitOperator<string>(atomValue);
		}

		/// <summary>
		/// Performs an implicit conversion from an <see cref="AtomValue"/> value to a <see cref="int"/>.
		/// </summary>
		/// <param name="atomValue">The atom value.</param>
		/// <returns>A <see cref="int"/> instance with the unboxed value of the <see cref="AtomValue"/>
		/// instance.</returns>
		public static implicit operator int(AtomValue atomValue)
		{
			return ImplicitOperator<int>(atomValue);
		}

		/// <summary>
		/// Performs an implicit conversion from an <see cref="AtomValue"/> value to a <see cref="uint"/>.
		/// </summary>
		/// <param name="atomValue">The atom value.</param>
		/// <returns>A <see cref="uint"/> instance with the unboxed value of the <see cref="AtomValue"/>
		/// instance.</returns>
		[CLSCompliant(false)]
		public static implicit operator uint(AtomValue atomValue)
		{
			return ImplicitOperator<uint>(atomValue);
		}

		/// <summary>
		/// Performs an implicit conversion from an <see cref="AtomValue"/> value to a <see cref="short"/>.
		/// </summary>
		/// <param name="atomValue">The atom value.</param>
		/// <returns>A <see cref="short"/> instance with the unboxed value of the <see cref="AtomValue"/>
		/// instance.</returns>
		public static implicit operator short(AtomValue atomValue)
		{
			return ImplicitOperator<short>(atomValue);
		}

		/// <summary>
		/// Performs an implicit conversion from an <see cref="AtomValue"/> value to a <see cref="ushort"/>.
		/// </summary>
		/// <param name="atomValue">The atom value.</param>
		/// <returns>A <see cref="ushort"/> instance with the unboxed value of the <see cref="AtomValue"/>
		/// instance.</returns>
		[CLSCompliant(false)]
		public static implicit operator ushort(AtomValue atomValue)
		{
			return ImplicitOperator<ushort>(atomValue);
		}

		/// <summary>
		/// Performs an implicit conversion from an <see cref="AtomValue"/> value to a <see cref="long"/>.
		/// </summary>
		/// <param name="atomValue">The atom value.</param>
		/// <returns>A <see cref="long"/> instance with the unboxed value of the <see cref="AtomValue"/>
		/// instance.</returns>
		public static implicit operator long(AtomValue atomValue)
		{
			return ImplicitOperator<long>(atomValue);
		}

		/// <summary>
		/// Performs an implicit conversion from an <see cref="AtomValue"/> value to a <see cref="ulong"/>.
		/// </summary>
		/// <param name="atomValue">The atom value.</param>
		/// <returns>A <see cref="ulong"/> instance with the unboxed value of the <see cref="AtomValue"/>
		/// instance.</returns>
		[CLSCompliant(false)]
		public static implicit operator ulong(AtomValue atomValue)
		{
			return ImplicitOperator<ulong>(atomValue);
		}

		/// <summary>
		/// Performs an implicit conversion from an <see cref="AtomValue"/> value to a <see cref="decimal"/>.
		/// </summary>
		/// <param name="atomValue">The atom value.</param>
		/// <returns>A <see cref="decimal"/> instance with the unboxed value of the <see cref="AtomValue"/>
		/// instance.</returns>
		public static implicit operator decimal(AtomValue atomValue)
		{
			return ImplicitOperator<decimal>(atomValue);
		}

		/// <summary>
		/// Performs an implicit conversion from an <see cref="AtomValue"/> value to a <see cref="double"/>.
		/// </summary>
		/// <param name="atomValue">The atom value.</param>
		/// <returns>A <see cref="double"/> instance with the unboxed value of the <see cref="AtomValue"/>
		/// instance.</returns>
		public static implicit operator double(AtomValue atomValue)
		{
			return ImplicitOperator<double>(atomValue);
		}

		/// <summary>
		/// Performs an implicit conversion from an <see cref="AtomValue"/> value to a <see cref="float"/>.
		/// </summary>
		/// <param name="atomValue">The atom value.</param>
		/// <returns>A <see cref="float"/> instance with the unboxed value of the <see cref="AtomValue"/>
		/// instance.</returns>
		public static implicit operator float(AtomValue atomValue)
		{
			return ImplicitOperator<float>(atomValue);
		}
		#endregion

		/// <summary>
		/// Performs an implicit conversion from an <see cref="AtomValue"/> value to a <see cref="bool"/>.
		/// </summary>
		/// <param name="atomValue">The atom value.</param>
		/// <returns>A <see cref="bool"/> instance with the unboxed value of the <see cref="AtomValue"/>
		/// instance.</returns>
		public static implicit operator bool(AtomValue atomValue)
		{
			return ImplicitOperator<bool>(atomValue);
		}

		/// <summary>
		/// Performs an implicit conversion from an <see cref="AtomValue"/> value to a <see cref="DateTime"/>.
		/// </summary>
		/// <param name="atomValue">The atom value.</param>
		/// <returns>A <see cref="DateTime"/> instance with the unboxed value of the <see cref="AtomValue"/>
		/// instance.</returns>
		public static implicit operator DateTime(AtomValue atomValue)
		{
			return ImplicitOperator<DateTime>(atomValue);
		}

		/// <summary>
		/// Performs an implicit conversion from an <see cref="AtomValue"/> value to a <see cref="Version"/>.
		/// </summary>
		/// <param name="atomValue">The atom value.</param>
		/// <returns>A <see cref="Version"/> instance with the unboxed value of the <see cref="AtomValue"/>
		/// instance.</returns>
		public static implicit operator Version(AtomValue atomValue)
		{
			return ImplicitOperator<Version>(atomValue);
		}

		/// <summary>
		/// Performs an implicit conversion from an <see cref="AtomValue"/> value to a <see cref="System.Guid"/>.
		/// </summary>
		/// <param name="atomValue">The atom value.</param>
		/// <returns>A <see cref="System.Guid"/> instance with the unboxed value of the <see cref="AtomValue"/>
		/// instance.</returns>
		public static implicit operator Guid(AtomValue atomValue)
		{
			return ImplicitOperator<Guid>(atomValue);
		}

		/// <summary>
		/// Converts the value of the <see cref="AtomValue"/> value to a specific type.
		/// </summary>
		/// <typeparam name="TReturn">The target type.</typeparam>
		/// <param name="atomValue">The atom value.</param>
		/// <returns>A specified instance with the unboxed value of the <see cref="AtomValue"/> instance.</returns>
		private static TReturn ImplicitOperator<TReturn>(AtomValue atomValue)
		{
			// The null check uses ReferenceEquals because == is overloaded on this type and would
			// call Equals.
			if (ReferenceEquals(atomValue, null))
			{
				throw new ArgumentNullException("atomValue");
			}

			// An exact type match is read straight from ValueT with no conversion, so an
			// AtomValue<int> read as int never goes through a TypeConverter.
			var safeAtom = atomValue as AtomValue<TReturn>;

			// if the value to convert is the same as requested type then simply return value
			if (safeAtom != null)
			{
				// ValueT still throws when the state is NotSet, so a reset value cannot be
				// converted implicitly.
				return safeAtom.ValueT;
			}

			// do a convert type conversion
			return atomValue.ConvertTo<TReturn>();
		}
		#endregion

		#region Operators

		/// <summary>
		/// Checks whether two <see cref="AtomValue"/> instances are equal.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns><c>true</c> if the values of <paramref name="left"/> and <paramref name="right"/> are equal,
		/// <c>false</c> otherwise.</returns>
		public static bool operator ==(AtomValue left, AtomValue right)
		{
			// Equals is the static object.Equals, which handles null on either side before calling
			// the virtual override.
			return Equals(left, right);
		}

		/// <summary>
		/// Checks whether two <see cref="AtomValue"/> instances are not equal.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns><c>true</c> if the values of <paramref name="left"/> and <paramref name="right"/> are not equal,
		/// <c>false</c> otherwise.</returns>
		public static bool operator !=(AtomValue left, AtomValue right)
		{
			return !Equals(left, right);
		}

		#region Equality Operators

		#region Value Types

		/// <summary>
		/// Checks whether two instances have the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values and types are equal, false otherwise.</returns>
		public static bool operator ==(DateTime left, AtomValue right)
		{
			// The primitive is wrapped in a new AtomValue<T>, so the comparison needs the same
			// runtime type and value; an AtomValue<long> holding 5 is not equal to int 5.
			return TypeSafeEquals(left, right);
		}

		/// <summary>
		/// Checks whether two instances have not the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values or types are not equal, false otherwise.</returns>
		public static bool operator !=(DateTime left, AtomValue right)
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
		public static bool operator ==(AtomValue left, DateTime right)
		{
			// Arguments are swapped so the primitive always goes first, making both operand orders
			// give the same result.
			return TypeSafeEquals(right, left);
		}

		/// <summary>
		/// Checks whether two instances have not the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values or types are not equal, false otherwise.</returns>
		public static bool operator !=(AtomValue left, DateTime right)
		{
			// Return the inverse of ==.
			return !TypeSafeEquals(right, left);
		}

		/// <summary>
		/// Checks whether two instances have the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values and types are equal, false otherwise.</returns>
		public static bool operator ==(bool left, AtomValue right)
		{
			return TypeSafeEquals(left, right);
		}

		/// <summary>
		/// Checks whether two instances have not the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values or types are not equal, false otherwise.</returns>
		public static bool operator !=(bool left, AtomValue right)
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
		public static bool operator ==(AtomValue left, bool right)
		{
			return TypeSafeEquals(right, left);
		}

		/// <summary>
		/// Checks whether two instances have not the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values or types are not equal, false otherwise.</returns>
		public static bool operator !=(AtomValue left, bool right)
		{
			// Return the inverse of ==.
			return !TypeSafeEquals(right, left);
		}

		/// <summary>
		/// Checks whether two instances have the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values and types are equal, false otherwise.</returns>
		public static bool operator ==(char left, AtomValue right)
		{
			return TypeSafeEquals(left, right);
		}

		/// <summary>
		/// Checks whether two instances have not the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values or types are not equal, false otherwise.</returns>
		public static bool operator !=(char left, AtomValue right)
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
		public static bool operator ==(AtomValue left, char right)
		{
			return TypeSafeEquals(right, left);
		}

		/// <summary>
		/// Checks whether two instances have not the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values or types are not equal, false otherwise.</returns>
		public static bool operator !=(AtomValue left, char right)
		{
			// Return the inverse of ==.
			return !TypeSafeEquals(right, left);
		}

		/// <summary>
		/// Checks whether two instances have the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values and types are equal, false otherwise.</returns>
		public static bool operator ==(byte left, AtomValue right)
		{
			return TypeSafeEquals(left, right);
		}

		/// <summary>
		/// Checks whether two instances have not the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values or types are not equal, false otherwise.</returns>
		public static bool operator !=(byte left, AtomValue right)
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
		public static bool operator ==(AtomValue left, byte right)
		{
			return TypeSafeEquals(right, left);
		}

		/// <summary>
		/// Checks whether two instances have not the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values or types are not equal, false otherwise.</returns>
		public static bool operator !=(AtomValue left, byte right)
		{
			// Return the inverse of ==.
			return !TypeSafeEquals(right, left);
		}

		#region Unsigned Types

		/// <summary>
		/// Checks whether two instances have the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values and types are equal, false otherwise.</returns>
		[CLSCompliant(false)]
		public static bool operator ==(sbyte left, AtomValue right)
		{
			return TypeSafeEquals(left, right);
		}

		/// <summary>
		/// Checks whether two instances have not the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values or types are not equal, false otherwise.</returns>
		[CLSCompliant(false)]
		public static bool operator !=(sbyte left, AtomValue right)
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
		[CLSCompliant(false)]
		public static bool operator ==(AtomValue left, sbyte right)
		{
			return TypeSafeEquals(right, left);
		}

		/// <summary>
		/// Checks whether two instances have not the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values or types are not equal, false otherwise.</returns>
		[CLSCompliant(false)]
		public static bool operator !=(AtomValue left, sbyte right)
		{
			// Return the inverse of ==.
			return !TypeSafeEquals(right, left);
		}

		/// <summary>
		/// Checks whether two instances have the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values and types are equal, false otherwise.</returns>
		public static bool operator ==(short left, AtomValue right)
		{
			return TypeSafeEquals(left, right);
		}

		/// <summary>
		/// Checks whether two instances have not the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values or types are not equal, false otherwise.</returns>
		public static bool operator !=(short left, AtomValue right)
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
		public static bool operator ==(AtomValue left, short right)
		{
			return TypeSafeEquals(right, left);
		}

		/// <summary>
		/// Checks whether two instances have not the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values or types are not equal, false otherwise.</returns>
		public static bool operator !=(AtomValue left, short right)
		{
			// Return the inverse of ==.
			return !TypeSafeEquals(right, left);
		}

		/// <summary>
		/// Checks whether two instances have the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values and types are equal, false otherwise.</returns>
		[CLSCompliant(false)]
		public static bool operator ==(ushort left, AtomValue right)
		{
			return TypeSafeEquals(left, right);
		}

		/// <summary>
		/// Checks whether two instances have not the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values or types are not equal, false otherwise.</returns>
		[CLSCompliant(false)]
		public static bool operator !=(ushort left, AtomValue right)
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
		[CLSCompliant(false)]
		public static bool operator ==(AtomValue left, ushort right)
		{
			return TypeSafeEquals(right, left);
		}

		/// <summary>
		/// Checks whether two instances have not the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values or types are not equal, false otherwise.</returns>
		[CLSCompliant(false)]
		public static bool operator !=(AtomValue left, ushort right)
		{
			// Return the inverse of ==.
			return !TypeSafeEquals(right, left);
		}

		/// <summary>
		/// Checks whether two instances have the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values and types are equal, false otherwise.</returns>
		public static bool operator ==(int left, AtomValue right)
		{
			return TypeSafeEquals(left, right);
		}

		/// <summary>
		/// Checks whether two instances have not the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values or types are not equal, false otherwise.</returns>
		public static bool operator !=(int left, AtomValue right)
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
		public static bool operator ==(AtomValue left, int right)
		{
			return TypeSafeEquals(right, left);
		}

		/// <summary>
		/// Checks whether two instances have not the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values or types are not equal, false otherwise.</returns>
		public static bool operator !=(AtomValue left, int right)
		{
			// Return the inverse of ==.
			return !TypeSafeEquals(right, left);
		}

		/// <summary>
		/// Checks whether two instances have the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values and types are equal, false otherwise.</returns>
		[CLSCompliant(false)]
		public static bool operator ==(uint left, AtomValue right)
		{
			return TypeSafeEquals(left, right);
		}

		/// <summary>
		/// Checks whether two instances have not the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values or types are not equal, false otherwise.</returns>
		[CLSCompliant(false)]
		public static bool operator !=(uint left, AtomValue right)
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
		[CLSCompliant(false)]
		public static bool operator ==(AtomValue left, uint right)
		{
			return TypeSafeEquals(right, left);
		}

		/// <summary>
		/// Checks whether two instances have not the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values or types are not equal, false otherwise.</returns>
		[CLSCompliant(false)]
		public static bool operator !=(AtomValue left, uint right)
		{
			// Return the inverse of ==.
			return !TypeSafeEquals(right, left);
		}

		/// <summary>
		/// Checks whether two instances have the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values and types are equal, false otherwise.</returns>
		public static bool operator ==(long left, AtomValue right)
		{
			return TypeSafeEquals(left, right);
		}

		/// <summary>
		/// Checks whether two instances have not the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values or types are not equal, false otherwise.</returns>
		public static bool operator !=(long left, AtomValue right)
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
		public static bool operator ==(AtomValue left, long right)
		{
			return TypeSafeEquals(right, left);
		}

		/// <summary>
		/// Checks whether two instances have not the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values or types are not equal, false otherwise.</returns>
		public static bool operator !=(AtomValue left, long right)
		{
			// Return the inverse of ==.
			return !TypeSafeEquals(right, left);
		}

		/// <summary>
		/// Checks whether two instances have the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values and types are equal, false otherwise.</returns>
		[CLSCompliant(false)]
		public static bool operator ==(ulong left, AtomValue right)
		{
			return TypeSafeEquals(left, right);
		}

		/// <summary>
		/// Checks whether two instances have not the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values or types are not equal, false otherwise.</returns>
		[CLSCompliant(false)]
		public static bool operator !=(ulong left, AtomValue right)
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
		[CLSCompliant(false)]
		public static bool operator ==(AtomValue left, ulong right)
		{
			return TypeSafeEquals(right, left);
		}

		/// <summary>
		/// Checks whether two instances have not the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values or types are not equal, false otherwise.</returns>
		[CLSCompliant(false)]
		public static bool operator !=(AtomValue left, ulong right)
		{
			// Return the inverse of ==.
			return !TypeSafeEquals(right, left);
		}

		#endregion

		/// <summary>
		/// Checks whether two instances have the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values and types are equal, false otherwise.</returns>
		public static bool operator ==(string left, AtomValue right)
		{
			return TypeSafeEquals(left, right);
		}

		/// <summary>
		/// Checks whether two instances have not the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values or types are not equal, false otherwise.</returns>
		public static bool operator !=(string left, AtomValue right)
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
		public static bool operator ==(AtomValue left, string right)
		{
			return TypeSafeEquals(right, left);
		}

		/// <summary>
		/// Checks whether two instances have not the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values or types are not equal, false otherwise.</returns>
		public static bool operator !=(AtomValue left, string right)
		{
			// Return the inverse of ==.
			return !TypeSafeEquals(right, left);
		}

		/// <summary>
		/// Checks whether two instances have the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values and types are equal, false otherwise.</returns>
		public static bool operator ==(Version left, AtomValue right)
		{
			return TypeSafeEquals(left, right);
		}

		/// <summary>
		/// Checks whether two instances have not the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values or types are not equal, false otherwise.</returns>
		public static bool operator !=(Version left, AtomValue right)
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
		public static bool operator ==(AtomValue left, Version right)
		{
			return TypeSafeEquals(right, left);
		}

		/// <summary>
		/// Checks whether two instances have not the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values or types are not equal, false otherwise.</returns>
		public static bool operator !=(AtomValue left, Version right)
		{
			// Return the inverse of ==.
			return !TypeSafeEquals(right, left);
		}

		/// <summary>
		/// Checks whether two instances have the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values and types are equal, false otherwise.</returns>
		public static bool operator ==(Guid left, AtomValue right)
		{
			return TypeSafeEquals(left, right);
		}

		/// <summary>
		/// Checks whether two instances have not the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values or types are not equal, false otherwise.</returns>
		public static bool operator !=(Guid left, AtomValue right)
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
		public static bool operator ==(AtomValue left, Guid right)
		{
			return TypeSafeEquals(right, left);
		}

		/// <summary>
		/// Checks whether two instances have not the same value.
		/// </summary>
		/// <param name="left">The left side value.</param>
		/// <param name="right">The right side value.</param>
		/// <returns>True if both values or types are not equal, false otherwise.</returns>
		public static bool operator !=(AtomValue left, Guid right)
		{
			// Return the inverse of ==.
			return !TypeSafeEquals(right, left);
		}
		#endregion

		#endregion

		#endregion

		#region Methods

		/// <summary>
		/// Converts the stored value to the specified type <typeparamref name="TReturn"/>.
		/// </summary>
		/// <typeparam name="TReturn">The target type.</typeparam>
		/// <returns>The value converted to the specified type.</returns>
		protected abstract TReturn ConvertTo<TReturn>();

		/// <summary>
		/// Retrieves the stored value, or the default of the underlying type if there is none.
		/// </summary>
		/// <returns>The stored value or the default of the underlying type.</returns>
		public abstract object GetValueOrDefault();

		/// <summary>
		/// Sets the stored value to the default of the underlying type.
		/// </summary>
		protected abstract void SetValueToDefault();

		#region Equality

		/// <summary>
		/// Checks if the left and the right operands have the same type and values.
		/// </summary>
		/// <typeparam name="T">The type of the value to compare to.</typeparam>
		/// <param name="left">The value to compare to.</param>
		/// <param name="right">An instance of the <see cref="AtomValue"/> type.</param>
		/// <returns><c>true</c> if both instances have the same type and values, <c>false</c> otherwise.</returns>
		protected static bool TypeSafeEquals<T>(T left, AtomValue right)
		{
			// The wrapper has no key and no parent; equality compares only type and value, so
			// neither affects the result.
			return Equals(new AtomValue<T>(left), right);
		}

		/// <summary>
		/// Checks if the <paramref name="obj"/> has the same type and value as this instance.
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
		/// <returns>The hash code of the value of this instance.</returns>
		public override int GetHashCode()
		{
			return CreateHashCode();
		}

		/// <summary>
		/// Checks if the <paramref name="other"/> has the same type and value as this instance.
		/// </summary>
		/// <param name="other">The value to compare to.</param>
		/// <returns><c>true</c> if the values and type are equal to each other, <c>false</c> otherwise.</returns>
		protected bool CheckEquality(object other)
		{
			// Comparing with null is false, even when this value holds null.
			if (other == null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			// The runtime types must match exactly, so an AtomValueReadOnly<int> never equals an
			// AtomValue<int> holding the same number.
			if (GetType() != other.GetType())
			{
				return false;
			}

			var otherValue = (AtomValue)other;

			// With the exact type equal the value types already match; this check only matters for
			// subclasses that override ValueType.
			if (ValueType != otherValue.ValueType)
			{
				return false;
			}

			// Value goes through ValueT, so comparing a value in state NotSet throws
			// InvalidOperationException instead of returning false.
			return Equals(Value, otherValue.Value);
		}

		/// <summary>
		/// Creates the hash code out of the value.
		/// </summary>
		/// <returns>The hash code of this instance.</returns>
		protected int CreateHashCode()
		{
			// The key is not part of the hash, matching Equals; two equal values with different
			// keys get the same hash.
			// Reading Value throws in state NotSet, so hashing a reset value also throws.
			if (Value == null)
			{
				// A null value hashes to 0, so all such values share one bucket.
				return 0;
			}

			return Value.GetHashCode();
		}
		#endregion

		#endregion
	}

	/// <summary>
	/// Carries the value involved in a value changing or changed event raised by an atom.
	/// </summary>
	public class AtomValueEventArgs : EventArgs
	{
		private readonly AtomValue _atomValue;

		public AtomValueEventArgs (AtomValue atomValue)
		{
			// The argument is stored as given and may be null.
			_atomValue = atomValue;
		}

		#region Properties

		/// <summary>
		/// Gets the atom value.
		/// </summary>
		/// <value>The atom value.</value>
		public AtomValue AtomValue
		{
			get
			{
				return _atomValue;
			}
		}

		#endregion
	}
}
