/*
 * Configuration record for one menu entry of a fragment description. Path, text, icon name,
 * shortcut, ID, visibility and events come from configuration, while MenuExtender fills in
 * MenuExtension, PositionInFile and IconData, rewrites Text with its resolved value and may
 * overwrite SlotPriority.
 */
using Valvavel.Core.Common.XmlMapper;

namespace Valvavel.Core.Components.Fragments.Config
{
    [System.Diagnostics.DebuggerDisplay("Path = {Path}, Name = {Name}, Tag = {Tag}")]
    public class MenuItem
    {
        private MenuExtension _menuExtension;
        private string _text;
        private string _icon;
        private object _iconData;
        private string _path;
        private string _shortcut;
        /// <summary>
        /// Items are visible unless configuration turns them off.
        /// </summary>
        private bool _visible = true;
        private string _id;
        private bool _seperator;
        /// <summary>
        /// -1 marks the priority as unset, so MenuExtender replaces it with the priority inherited
        /// from an earlier BequeathSlotPriority item in the same extension, or 0.
        /// </summary>
        private int _slotPriority = -1;
        private int _positionInFile;
        /// <summary>
        /// Created with the item and exposed without a setter, so Events starts non-null and is
        /// filled through the collection itself.
        /// </summary>
        private EventCollection _events = new EventCollection();
        private bool _bequeathSlotPriority;

        public MenuExtension MenuExtension { get => _menuExtension; set => _menuExtension = value; }

        public string Text { get => _text; set => _text = value; }
        public string Icon { get => _icon; set => _icon = value; }

        [DeserializerReadOnly]
        public object IconData { get => _iconData; set => _iconData = value; }
        /// <summary>
        /// Dotted, bracketed path such as "[File].[END]"; all but the last segment name submenus
        /// and the last names the slot.
        /// </summary>
        public string Path { get => _path; set => _path = value; }
        public int SlotPriority { get => _slotPriority; set => _slotPriority = value; }

        public bool BequeathSlotPriority { get => _bequeathSlotPriority; set => _bequeathSlotPriority = value; }

        [DeserializerReadOnly]
        public int PositionInFile { get => _positionInFile; set => _positionInFile = value; }
        public bool Seperator { get => _seperator; set => _seperator = value; }
        public string ID { get => _id; set => _id = value; }
        public string Shortcut { get => _shortcut; set => _shortcut = value; }
        public bool Visible { get => _visible; set => _visible = value; }

        public EventCollection Events
        {
            get
            {
                return _events;
            }
        }
    }
}
