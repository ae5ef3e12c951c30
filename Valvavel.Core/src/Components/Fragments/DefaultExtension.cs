using Valvavel.Core.Components.Fragments.Config;

namespace Valvavel.Core.Components.Fragments
{
    /// <summary>
    /// This class defines the default Fragment file extension point. It allows for component wide event handler
    /// registration that is tailored for uplifting old COM events to the DotNet event model.
    /// </summary>
    public class DefaultExtension : Extension
    {
        /// <summary>
        /// This is the specific event handler registration for an extension point fragment.
        /// </summary>
        public EventCollection Events { get { return _events; } }
        /// <summary>
        /// Created once with the extension, so Events is never null.
        /// </summary>
        private EventCollection _events = new EventCollection();

        public DefaultExtension()
            : base()
        {
        }
    }
}
