/*
 * Fills query entities from an open data reader, building at runtime the class that holds each
 * row's values. Set copies the current row into the entity's Data object through the base class's
 * SetProperties. Reader columns with no matching property are accepted and, when warnings are on,
 * logged by name together with the entity type and select name. OnCreateIDataImplementationType
 * emits a class implementing the data interface, with one private backing field per property.
 * OnCreateIDataType emits the delegate that SetIDataImplementation uses to hand a data object to
 * an entity.
 */
using System;
using System.Data;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;

using Valvavel.Core.Persistence.Utilities;

using VALVAVEL.Core.Diagnostics.LoggingV4;

namespace Valvavel.Core.Persistence.Runtime
{
	internal class QueryObjectIDataAccessor<T> : ObjectIDataAccessor<T>
		where T : class, IQueryEntity
	{
		private static readonly Logger _log = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// May be null; it is only used to name the select in the warning text, where null is shown
		/// as "default".
		/// </summary>
		private readonly ISelectInfo _selectInfo;
		/// <summary>
		/// Stays null until OnCreateIDataType runs; until then SetIDataImplementation does nothing
		/// because of the null-conditional call.
		/// </summary>
		private IQueryEntityDataFieldSetter _queryDataFieldSetter;

		public QueryObjectIDataAccessor(IEntityContext entityContext, ISelectInfo selectInfo)
			: base(entityContext)
		{
			_selectInfo = selectInfo;
		}

		public void Set(IQueryEntity target)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}

			// Row values are written into target.Data, not onto the entity's own properties.
			SetProperties(target.Data);
		}

		protected override void TraceOrphanedColumns(IDataReader reader)
		{
			// The column scan is skipped entirely when warnings are off.
			if (_log.IsWarnEnabled)
			{
				bool fieldMissing = false;
				StringBuilder sb = new StringBuilder();

				for (int i = 0; i < reader.FieldCount; i++)
				{
					// A null cache slot at index i marks a reader column with no property; for
					// columns A, B and C where only B is unmapped, the message ends with " B;".
					if (PropertyAccessorCache[i] == null)
					{
						sb.AppendFormat(" {0};", reader.GetName(i));
						fieldMissing = true;
					}
				}

				if (fieldMissing)
				{
					StringBuilder msg = new StringBuilder();
					string selectinfo = _selectInfo == null ? "default" : _selectInfo.Name;
					msg.AppendFormat("Unmapped columns found: querytype: {0}; sqlselect: {1};", typeof(T), selectinfo);
					msg.Append(sb.ToString());

					_log.Warn(msg.ToString());
				}
			}
		}

		/// <summary>
		/// Returns true unconditionally; columns with no property are reported by
		/// TraceOrphanedColumns instead.
		/// </summary>
		protected override bool AcceptMissingColumns()
		{
			return true;
		}

		protected override void SetIDataImplementation(T target, object data)
		{
			_queryDataFieldSetter?.Invoke(target, data as IQueryEntityData);
		}

		protected override void OnCreateIDataType(Type dataType)
		{
			Type[] parameterTypes = new Type[2] { typeof(IQueryEntity), typeof(IQueryEntityData) };
			DynamicMethod m = new DynamicMethod(string.Empty, null, parameterTypes, typeof(ObjectIDataAccessor<T>).Module);
			ILGenerator il = m.GetILGenerator();

			// Argument 0 is the receiver of the Data setter and is not cast first, so every entity
			// passed in must implement IQueryEntityDataHandler.
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldarg_1);
			il.Emit(OpCodes.Callvirt, typeof(IQueryEntityDataHandler).GetMethod("set_Data"));

			il.Emit(OpCodes.Ret);

			_queryDataFieldSetter = (IQueryEntityDataFieldSetter)m.CreateDelegate(typeof(IQueryEntityDataFieldSetter));
		}

		protected override Type OnCreateIDataImplementationType(Type dataInterface, Type entityType)
		{
			//Define a class that implements the interface dataInterface.
			TypeBuilder typeBuilder = ObjectIDataAccessor<T>.CreateIDataImplementationClass(entityType);
			typeBuilder.AddInterfaceImplementation(dataInterface);

			//Create a constructor calling the object constructor.
			ConstructorInfo ci = Type.GetType("System.Object").GetConstructor(Type.EmptyTypes);

			// The constructor takes one object argument, but its body only calls the object base
			// constructor.
			ILGenerator il = typeBuilder.DefineConstructor(
					 MethodAttributes.Public,
					 CallingConventions.Standard,
					 new Type[] { typeof(object) }).GetILGenerator();

			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Call, ci);
			il.Emit(OpCodes.Ret);

			PropertyInfo[] properties = dataInterface.GetProperties();

			foreach (PropertyInfo propertyInfo in properties)
			{
				Type propertyType = propertyInfo.PropertyType;
				// A property Name gets the field _Name, and both generated properties read or
				// write that field.
				FieldBuilder fieldBuilder = typeBuilder.DefineField("_" + propertyInfo.Name, propertyType, FieldAttributes.Private);
				GenerateFieldGetterOnlyProperty(typeBuilder, propertyInfo.Name, propertyType, fieldBuilder);
				GenerateDirectProperty(typeBuilder, propertyInfo.Name, propertyType, fieldBuilder);
			}

			return typeBuilder.CreateType();
		}
	}
}
