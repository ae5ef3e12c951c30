using System;
using System.Runtime.Serialization;

namespace Valvavel.InstallationService.Common
{
    /// <summary>
    /// an update + state information
    /// </summary>
    [Serializable]
    [DataContract]
    public class UpdateWithState : Update, IUpdateWithState
    {
        /// <summary>
        /// DataContract serialization uses this private field, while the XmlSerializer writes the
        /// State property as an attribute; both carry the same value.
        /// </summary>
        [DataMember]
        private UpdateState _state;
        /// <summary>
        /// The state
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public UpdateState State
        {
            get => _state;
            set => _state = value;
        }

        /// <summary>
        /// creates a new update with state
        /// </summary>
        /// <param name="state">The state</param>
        /// <param name="update">The update</param>
        public UpdateWithState(UpdateState state, IUpdate update)
            : base(update, update.UpdateId, update.UpdateRight, update.UserInteraction)
        {
            // The base constructor takes the id, right and interaction from the given update, so
            // the copy keeps them.
            _state = state;
        }
    }
}
