/*
 * Builds, at run time, a public type that implements an interface, or derives from a class and
 * implements that class's interfaces, and forwards every call to an InvocationDelegate. Create
 * names the type with CreateTypeName and reuses a type of that name if the module's assembly
 * already holds one. Otherwise it defines the type in the module's builder:
 * EmitFieldsAndConstructorImplementation adds the handler field and the single constructor, then
 * EmitInterfaceImplementation emits one body per interface method. Each body packs the arguments
 * into an object array, passes the method's MethodInfo and that array to the handler, writes
 * ref/out values back from the array and converts the handler's result to the declared return
 * type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace Valvavel.Core.Common.Dynamics
{
    /// <summary>
    /// Implements <see cref="IDynamicProxyFactory"/>.
    /// </summary>
    public class DynamicProxyFactory : IDynamicProxyFactory
    {
        #region Members

        /// <summary>
        /// Type of both the emitted handler field and the constructor parameter; its Invoke method
        /// is what every emitted body calls.
        /// </summary>
        private static readonly System.Type s_DelegateType;
        /// <summary>
        /// Maps a primitive type to its indirect load opcode at index 0 and its indirect store
        /// opcode at index 1. These are used to read and write through ref/out pointers and to read
        /// an unboxed primitive result. A primitive missing from the map makes the lookup throw
        /// KeyNotFoundException while the method is emitted.
        /// </summary>
        private static readonly Dictionary<System.Type, OpCode[]> s_OpCodeTypeMap;

        /// <summary>
        /// Left null by the parameterless constructor and filled from DynamicModule.DefaultModule
        /// on first use by the Module getter.
        /// </summary>
        private IDynamicModule _module;

        #endregion Members

        #region Constructors

        /// <summary>
        /// Creates a static instance of the class.
        /// </summary>
        static DynamicProxyFactory()
        {
            s_DelegateType = typeof(InvocationDelegate);
            s_OpCodeTypeMap = new Dictionary<System.Type, OpCode[]>();
            s_OpCodeTypeMap.Add(typeof(System.Boolean), new OpCode[] { OpCodes.Ldind_I1, OpCodes.Stind_I1 });
            // Loads differ by sign so that unsigned values are zero-extended, but one store opcode
            // serves both signed and unsigned types of a size because a store only truncates; e.g.
            // Byte reads with Ldind_U1 and writes with Stind_I1.
            s_OpCodeTypeMap.Add(typeof(System.Byte), new OpCode[] { OpCodes.Ldind_U1, OpCodes.Stind_I1 });
            s_OpCodeTypeMap.Add(typeof(System.Int16), new OpCode[] { OpCodes.Ldind_I2, OpCodes.Stind_I2 });
            s_OpCodeTypeMap.Add(typeof(System.UInt16), new OpCode[] { OpCodes.Ldind_U2, OpCodes.Stind_I2 });
            // Char is read and written as an unsigned 16-bit value, the same as UInt16.
            s_OpCodeTypeMap.Add(typeof(System.Char), new OpCode[] { OpCodes.Ldind_U2, OpCodes.Stind_I2 });
            s_OpCodeTypeMap.Add(typeof(System.Int32), new OpCode[] { OpCodes.Ldind_I4, OpCodes.Stind_I4 });
            s_OpCodeTypeMap.Add(typeof(System.UInt32), new OpCode[] { OpCodes.Ldind_U4, OpCodes.Stind_I4 });
            s_OpCodeTypeMap.Add(typeof(System.Int64), new OpCode[] { OpCodes.Ldind_I8, OpCodes.Stind_I8 });
            s_OpCodeTypeMap.Add(typeof(System.Single), new OpCode[] { OpCodes.Ldind_R4, OpCodes.Stind_R4 });
            s_OpCodeTypeMap.Add(typeof(System.Double), new OpCode[] { OpCodes.Ldind_R8, OpCodes.Stind_R8 });
        }

        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
        public DynamicProxyFactory() { }

        /// <summary>
        /// Creates an instnace of the class based on the specified module.
        /// </summary>
        /// <param name="module">
        /// The module from which to create new proxies.
        /// </param>
        public DynamicProxyFactory(IDynamicModule module)
            : this()
        {
            this.Module = module;
        }

        #endregion Constructors

        #region IDynamicProxyFactory Members

        /// <summary>
        /// Creates a new proxy instance of the given type.
        /// </summary>
        /// <param name="handler">
        /// Delegate that handles the invocation request.
        /// </param>
        /// <returns>
        /// The proxy instance.
        /// </returns>
        public TInterfaceType Create<TInterfaceType>(InvocationDelegate handler)
            where TInterfaceType : class
        {
            Type interfaceType = typeof(TInterfaceType);
            Type proxyType = null;
            string typeName;

            // The name also acts as the cache key for the lookup below; e.g.
            // System.Collections.IList becomes "System_Collections_IList_Proxy".
            typeName = this.CreateTypeName(interfaceType);

            // GetType with false returns null instead of throwing when the name is absent, so a
            // proxy type built by an earlier call in the same module is found here and reused.
            proxyType = this.Module.Assembly.GetType(typeName, false);

            if (proxyType == null)
            {
                Type[] interfaces;

                if (interfaceType.IsInterface)
                {
                    interfaces = new Type[] { interfaceType };
                }
                else
                {
                    // A class proxy implements every interface of the class; class members that no
                    // interface declares get no forwarding body.
                    interfaces = interfaceType.GetInterfaces();
                }

                // Uses System.Object as the base type of an interface proxy, so the proxy exposes
                // only the interface members and the handler field. A class proxy derives from the
                // class, so it can be returned as that class.
                TypeBuilder typeBuilder = this.Module.Builder.DefineType(typeName, TypeAttributes.Public, interfaceType.IsInterface ? typeof(object) : interfaceType, interfaces);

                // The field must exist before any method body is emitted, because every body loads
                // it.
                FieldBuilder handlerField = EmitFieldsAndConstructorImplementation(typeBuilder);

                for (int i = 0; i < interfaces.Length; i++)
                {
                    // The index i is baked into each emitted body so that the body can find this
                    // interface again by position at run time.
                    EmitInterfaceImplementation(typeBuilder, handlerField, interfaces[i], i);
                }

                // Once the type is created, the name lookup above finds it on later calls with the
                // same interface type.
                proxyType = typeBuilder.CreateType();
            }

            // Looks up the one constructor emitted for the type, which takes only the delegate,
            // and passes the handler to it unchanged.
            object value = proxyType.GetConstructor(new System.Type[] { typeof(InvocationDelegate) }).Invoke(new object[] { handler });

            return (TInterfaceType)value;
        }

        /// <summary>
        /// Called when a type name is being deducted for a proxy instance.
        /// </summary>
        /// <param name="type">
        /// The type that's being proxied.
        /// </param>
        /// <returns>
        /// The name that the proxy is to be created with.
        /// </returns>
        public string CreateTypeName(Type type)
        {
            // A null type is rejected before the name is built, because building the name reads
            // the type's Namespace and Name.
            if (type == null) { throw new ArgumentNullException("type"); }

            return type.Namespace.Replace(".", "_") + "_" + type.Name + "_Proxy";
        }

        #endregion IDynamicProxyFactory Members

        #region Language Implementors

        /// <summary>
        /// Emits field and constructor implementations.
        /// </summary>
        /// <param name="typeBuilder">
        /// The type builder that's building the type being proxied.
        /// </param>
        /// <returns>
        /// The field builder for the handler field.
        /// </returns>
        protected static FieldBuilder EmitFieldsAndConstructorImplementation(TypeBuilder typeBuilder)
        {
            if (typeBuilder == null) { throw new ArgumentNullException("typeBuilder"); }

            // Private instance field named "handler" that holds the delegate each proxy instance
            // forwards to.
            FieldBuilder handlerField = typeBuilder.DefineField("handler", s_DelegateType, FieldAttributes.Private);

            // The constructor's only parameter is the delegate, which matches the constructor
            // lookup in Create.
            ILGenerator ilg = typeBuilder.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new System.Type[] { s_DelegateType }).GetILGenerator();

            // Calls the parameterless base constructor before storing the field, as IL for a
            // constructor requires.
            ilg.Emit(OpCodes.Ldarg_0);
            // For an interface proxy the base is System.Object. A class proxy needs a public
            // parameterless constructor in its class, because this lookup finds only public
            // constructors.
            ConstructorInfo baseConstructor = typeBuilder.BaseType.GetConstructor(new System.Type[0]);
            ilg.Emit(OpCodes.Call, baseConstructor);

            ilg.Emit(OpCodes.Ldarg_0);
            ilg.Emit(OpCodes.Ldarg_1);
            // Stores argument 1, the delegate, into this.handler.
            ilg.Emit(OpCodes.Stfld, handlerField);

            ilg.Emit(OpCodes.Ret);

            return handlerField;
        }

        /// <summary>
        /// Emits all method code implementations for the given interface.
        /// </summary>
        /// <param name="typeBuilder">
        /// The type builder that's building the type being proxied.
        /// </param>
        /// <param name="handlerField">
        /// The field builder for the handler field.
        /// </param>
        /// <param name="ifc">
        /// The interface that the type implements.
        /// </param>
        /// <param name="idx">
        /// The index of the interface in the list.
        /// </param>
        protected static void EmitInterfaceImplementation(TypeBuilder typeBuilder, FieldInfo handlerField, System.Type ifc, int idx)
        {
            // The position of each method in this array becomes the index i compiled into its
            // body, so the run-time lookup must see the methods in the same order.
            MethodInfo[] methods = ifc.GetMethods();

            for (int i = 0; i < methods.Length; i++)
            {
                MethodInfo method = methods[i];
                ParameterInfo[] paramInfos = method.GetParameters();
                System.Type[] paramTypes = new System.Type[paramInfos.Length];
                ILGenerator ilg;

                for (int j = 0; j < paramInfos.Length; j++)
                {
                    paramTypes[j] = paramInfos[j].ParameterType;
                }

                // The method is public and virtual and has the interface method's name and
                // signature, so the runtime maps it to that interface method.
                ilg = typeBuilder
                    .DefineMethod(method.Name, MethodAttributes.Public | MethodAttributes.Virtual, method.ReturnType, paramTypes)
                    .GetILGenerator();

                // Local 0 holds the argument array. Local 1 is declared only for non-void methods
                // and holds the result until the by-ref values have been copied back.
                ilg.DeclareLocal(typeof(object[]));

                if (!method.ReturnType.Equals(typeof(void)))
                {
                    ilg.DeclareLocal(method.ReturnType);
                }

                // Array instantiation and initialization
                ilg.Emit(OpCodes.Ldc_I4, paramInfos.Length);
                // The array has one slot per parameter; a method with no parameters gets an empty
                // array.
                ilg.Emit(OpCodes.Newarr, typeof(object));
                ilg.Emit(OpCodes.Stloc_0);

                // Copy indirect arguments
                for (int p = 0; p < paramInfos.Length; p++)
                {
                    ilg.Emit(OpCodes.Ldloc_0);
                    ilg.Emit(OpCodes.Ldc_I4, p);
                    // Argument 0 is this, so parameter p is argument p+1; e.g. p = 2 emits
                    // Ldarg_3.
                    switch (p + 1)
                    {
                        case 0: ilg.Emit(OpCodes.Ldarg_0); break;
                        case 1: ilg.Emit(OpCodes.Ldarg_1); break;
                        case 2: ilg.Emit(OpCodes.Ldarg_2); break;
                        case 3: ilg.Emit(OpCodes.Ldarg_3); break;
                        default: ilg.Emit(OpCodes.Ldarg_S, p + 1); break;
                    }

                    // A ref or out argument arrives as a pointer, so its current value is read
                    // through the pointer before it goes into the array.
                    if (paramInfos[p].ParameterType.IsByRef)
                    {
                        System.Type elemType = paramInfos[p].ParameterType.GetElementType();

                        if (elemType.IsValueType)
                        {
                            if (elemType.IsEnum)
                            {
                                // Enums are read as 4-byte integers here.
                                ilg.Emit(OpCodes.Ldind_I4);
                            }
                            else if (elemType.IsPrimitive)
                            {
                                ilg.Emit(s_OpCodeTypeMap[elemType][0]);
                            }
                            else
                            {
                                // Any other struct is copied out of the pointer with Ldobj.
                                ilg.Emit(OpCodes.Ldobj, elemType);
                            }
                            // The value is boxed so it can be stored in the object array.
                            ilg.Emit(OpCodes.Box, elemType);
                        }
                        else
                        {
                            // For a reference type the pointer holds an object reference, which is
                            // loaded without boxing.
                            ilg.Emit(OpCodes.Ldind_Ref);
                        }
                    }
                    else if (paramInfos[p].ParameterType.IsValueType)
                    {
                        // A plain value-type argument is boxed; a reference-type argument goes
                        // into the array unchanged.
                        ilg.Emit(OpCodes.Box, paramInfos[p].ParameterType);
                    }

                    ilg.Emit(OpCodes.Stelem_Ref);
                }

                // Emit the additional parameters required
                ilg.Emit(OpCodes.Ldarg_0);
                // Pushes the delegate as the target of the Invoke call emitted below.
                ilg.Emit(OpCodes.Ldfld, handlerField);

                ilg.Emit(OpCodes.Ldarg_0);
                // Recovers the MethodInfo at run time as
                // this.GetType().GetInterfaces()[idx].GetMethods()[i]. This depends on the proxy
                // type listing its interfaces in the same order as the interfaces array built in
                // Create.
                ilg.EmitCall(OpCodes.Call, typeof(object).GetMethod("GetType", new System.Type[] { }), null);
                ilg.EmitCall(OpCodes.Callvirt, System.Type.GetType("System.Type").GetMethod("GetInterfaces", new System.Type[] { }), null);
                ilg.Emit(OpCodes.Ldc_I4, idx);
                ilg.Emit(OpCodes.Ldelem_Ref);

                ilg.EmitCall(OpCodes.Callvirt, System.Type.GetType("System.Type").GetMethod("GetMethods", new System.Type[] { }), null);
                ilg.Emit(OpCodes.Ldc_I4, i);
                ilg.Emit(OpCodes.Ldelem_Ref);

                // Invoke the handler delegate
                ilg.Emit(OpCodes.Ldloc_0);
                // Invoke receives the MethodInfo and the argument array; the object it returns
                // stays on the stack.
                ilg.EmitCall(OpCodes.Callvirt, s_DelegateType.GetMethod("Invoke"), null);

                if (!method.ReturnType.Equals(typeof(void)))
                {
                    if (method.ReturnType.IsValueType)
                    {
                        // A value-type result is unboxed to an address and then loaded using the
                        // same rules as by-ref reads; e.g. an int result runs Unbox Int32 followed
                        // by Ldind_I4.
                        ilg.Emit(OpCodes.Unbox, method.ReturnType);
                        if (method.ReturnType.IsEnum)
                        {
                            ilg.Emit(OpCodes.Ldind_I4);
                        }
                        else if (method.ReturnType.IsPrimitive)
                        {
                            ilg.Emit(s_OpCodeTypeMap[method.ReturnType][0]);
                        }
                        else
                        {
                            ilg.Emit(OpCodes.Ldobj, method.ReturnType);
                        }
                    }
                    else
                    {
                        // A reference result is cast to the return type, so a handler result of
                        // another type throws InvalidCastException inside the proxy method.
                        ilg.Emit(OpCodes.Castclass, method.ReturnType);
                    }

                    ilg.Emit(OpCodes.Stloc_1);
                }
                else
                {
                    // A void method discards whatever the handler returned.
                    ilg.Emit(OpCodes.Pop);
                }

                // Copy indirect arguments back
                for (int p = 0; p < paramInfos.Length; p++)
                {
                    // Only by-ref parameters are copied back, so changes the handler makes to the
                    // array slots of other parameters never reach the caller.
                    if (paramInfos[p].ParameterType.IsByRef)
                    {
                        System.Type elemType = paramInfos[p].ParameterType.GetElementType();

                        switch (p + 1)
                        {
                            case 0: ilg.Emit(OpCodes.Ldarg_0); break;
                            case 1: ilg.Emit(OpCodes.Ldarg_1); break;
                            case 2: ilg.Emit(OpCodes.Ldarg_2); break;
                            case 3: ilg.Emit(OpCodes.Ldarg_3); break;
                            default: ilg.Emit(OpCodes.Ldarg_S, p + 1); break;
                        }
                        // The stack now holds the destination pointer followed by the array
                        // element that will be written through it.
                        ilg.Emit(OpCodes.Ldloc_0);
                        ilg.Emit(OpCodes.Ldc_I4, p);
                        ilg.Emit(OpCodes.Ldelem_Ref);
                        if (elemType.IsValueType)
                        {
                            // The boxed value is unboxed, loaded and then stored through the
                            // pointer, mirroring the read path above.
                            ilg.Emit(OpCodes.Unbox, elemType);
                            if (elemType.IsEnum)
                            {
                                ilg.Emit(OpCodes.Ldind_I4);
                                ilg.Emit(OpCodes.Stind_I4);
                            }
                            else if (elemType.IsPrimitive)
                            {
                                OpCode[] opCodes = s_OpCodeTypeMap[elemType];
                                ilg.Emit(opCodes[0]);
                                ilg.Emit(opCodes[1]);
                            }
                            else
                            {
                                ilg.Emit(OpCodes.Ldobj, elemType);
                                ilg.Emit(OpCodes.Stobj, elemType);
                            }
                        }
                        else
                        {
                            // The element is cast to the parameter's element type and then stored
                            // through the pointer as a reference.
                            ilg.Emit(OpCodes.Castclass, elemType);
                            ilg.Emit(OpCodes.Stind_Ref);
                        }
                    }
                }

                if (!method.ReturnType.Equals(typeof(void)))
                {
                    // The result is reloaded only after the copy-back, so the by-ref writes happen
                    // before the method returns.
                    ilg.Emit(OpCodes.Ldloc_1);
                }

                ilg.Emit(OpCodes.Ret);
            }
        }

        #endregion Language Implementors

        #region Properties

        /// <summary>
        /// Gets/sets the dynamic module to use.
        /// </summary>
        protected IDynamicModule Module
        {
            get
            {
                // This lazy default lets a factory built with the parameterless constructor, such
                // as the one DynamicProxy holds, use the shared default module.
                if (_module == null) { _module = DynamicModule.DefaultModule; }
                return _module;
            }
            set { _module = value; }
        }

        #endregion Properties
    }
}
