namespace Valvavel.Core.Common.Dynamics
{
    /// <summary>
    /// Base class for all dynamic proxies.
    /// </summary>
    public class DynamicProxy : IDynamicProxy
    {
        #region Members

#pragma warning disable IDE0032
#pragma warning disable IDE0032
        /// <summary>
        /// A single factory is shared by all callers, so proxy types are cached process-wide.
        /// </summary>
        private static readonly IDynamicProxyFactory s_Factory = new DynamicProxyFactory();
#pragma warning restore IDE0032
#pragma warning restore IDE0032

        /// <summary>
        /// The current handler that will receive calls when methods are invoked on the instance.
        /// </summary>
#pragma warning disable IDE0044
        internal InvocationDelegate _handler;
#pragma warning restore IDE0044

        #endregion Members

        #region Constructors

        /// <summary>
        /// Default constructor that stores the handler
        /// </summary>
        protected DynamicProxy(InvocationDelegate handler)
        {
            // The handler may be null. Target then returns null.
            _handler = handler;
        }

        #endregion Constructors

        #region Static Members

        /// <summary>
        /// Creates a new dynamic proxy instance.
        /// </summary>
        /// <param name="handler">
        /// The handler that will receive calls when methods are invoked on the instance.
        /// </param>
        /// <returns>
        /// The new dynamic proxy instance.
        /// </returns>
        public static TInterfaceType Create<TInterfaceType>(InvocationDelegate handler)
            where TInterfaceType : class
        {
            return DynamicProxy.Factory.Create<TInterfaceType>(handler);
        }

        /// <summary>
        /// Gets the version of the dynamic proxy factory being used.
        /// </summary>
        public static IDynamicProxyFactory Factory
        {
            get { return s_Factory; }
        }

        #endregion Static Members

        #region IDynamicProxy Members

        /// <summary>
        /// Gets whether or not the instance is a proxy. This method returns true.
        /// </summary>
        public bool IsProxy
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the target transparent object the handler is working against.
        /// </summary>
        public object Target
        {
            get
            {
                if (this.Handler == null) { return null; }

                // Delegate.Target is the object an instance handler is bound to, or null for a
                // static method.
                return this.Handler.Target;
            }
        }

        /// <summary>
        /// Gets the current handler that will receive calls when methods are invoked on the instance.
        /// </summary>
        public InvocationDelegate Handler
        {
            get { return _handler; }
        }

        #endregion IDynamicProxy Members
    }
}
