/*
 * Holds the configuration of entity relations. The abstract base keeps the values that direct and
 * indirect relations share, and each of its property setters raises PropertyChanged with the
 * property's name. An indirect relation adds a join table with key columns for both sides. The
 * collection finds relations by their Name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Valvavel.Core.Persistence.Configuration
{
    /// <summary>
    /// What direct and indirect relations (xml Relation elements) share.
    /// </summary>
    public abstract class RelationConfiguration : IRelationConfiguration
    {
        private string _name;
        private string _foreignEntityTypeName;
        private Cardinality _cardinality;
        private RelationMapping _relationMapping;
        private RelationAction _removeChildAction;
        private RelationAction _deleteParentAction;
        private bool _isNullable;
        private bool _cascadeLocks;
        /// <summary>
        /// Holds the local key names in order. LocalKey is the first entry, and LocalKeys exposes
        /// this same list.
        /// </summary>
        private readonly List<string> _localKeys = new List<string>();
        private readonly List<string> _foreignKeys = new List<string>();

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }

        public string ForeignEntityTypeName
        {
            get { return _foreignEntityTypeName; }
            set { _foreignEntityTypeName = value; OnPropertyChanged("ForeignEntityTypeName"); }
        }

        public Cardinality Cardinality
        {
            get { return _cardinality; }
            set { _cardinality = value; OnPropertyChanged("Cardinality"); }
        }

        public RelationMapping RelationMapping
        {
            get { return _relationMapping; }
            set { _relationMapping = value; OnPropertyChanged("RelationMapping"); }
        }

        public RelationAction RemoveChildAction
        {
            get { return _removeChildAction; }
            set { _removeChildAction = value; OnPropertyChanged("RemoveChildAction"); }
        }

        public RelationAction DeleteParentAction
        {
            get { return _deleteParentAction; }
            set { _deleteParentAction = value; OnPropertyChanged("DeleteParentAction"); }
        }

        /// <summary>
        /// The first local key; setting it replaces all local keys.
        /// </summary>
        public string LocalKey
        {
            get { return _localKeys.Count > 0 ? _localKeys[0] : null; }
            set { _localKeys.Clear(); _localKeys.Add(value); OnPropertyChanged("LocalKey"); }
        }

        public string ForeignKey
        {
            get { return _foreignKeys.Count > 0 ? _foreignKeys[0] : null; }
            // Like LocalKey, this clears the foreign keys and stores the value as their only
            // entry. The change is reported as "ForeignKey".
            set { _foreignKeys.Clear(); _foreignKeys.Add(value); OnPropertyChanged("ForeignKey"); }
        }

        public bool IsNullable
        {
            get { return _isNullable; }
            set { _isNullable = value; OnPropertyChanged("IsNullable"); }
        }

        public bool CascadeLocks
        {
            get { return _cascadeLocks; }
            set { _cascadeLocks = value; OnPropertyChanged("CascadeLocks"); }
        }

        /// <summary>
        /// Adding to or removing from this list directly raises no PropertyChanged; only the
        /// LocalKey setter does.
        /// </summary>
        public IList<string> LocalKeys
        {
            get { return _localKeys; }
        }

        public IList<string> ForeignKeys
        {
            get { return _foreignKeys; }
        }

        /// <summary>
        /// Raises PropertyChanged with the property name passed by each setter; nothing happens
        /// when there are no subscribers.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            // The handler is copied first, so a subscriber removed after the null check cannot
            // leave a null delegate to be called.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// A relation whose foreign keys sit in the related entity's table.
    /// </summary>
    public class DirectRelationConfiguration : RelationConfiguration
    {
    }

    /// <summary>
    /// The join table of an indirect relation: its name and its key columns for both sides.
    /// </summary>
    public class IndirectionTableConfiguration
    {
        /// <summary>
        /// Join-table columns matched with the parent's local keys. This list is separate from the
        /// relation's own LocalKeys.
        /// </summary>
        private readonly List<string> _localKeys = new List<string>();
        private readonly List<string> _foreignKeys = new List<string>();

        public string Name { get; set; }

        /// <summary>
        /// Columns that hold the parent's local key values.
        /// </summary>
        public IList<string> LocalKeys
        {
            get { return _localKeys; }
        }

        /// <summary>
        /// Columns that hold the related entity's key values.
        /// </summary>
        public IList<string> ForeignKeys
        {
            get { return _foreignKeys; }
        }
    }

    /// <summary>
    /// A relation through a join table.
    /// </summary>
    public class IndirectRelationConfiguration : RelationConfiguration
    {
        /// <summary>
        /// Created with the relation and never replaced, so callers fill in its name and key lists
        /// in place.
        /// </summary>
        private readonly IndirectionTableConfiguration _indirectionTable = new IndirectionTableConfiguration();

        public IndirectionTableConfiguration IndirectionTable
        {
            get { return _indirectionTable; }
        }
    }

    /// <summary>
    /// The relations of an entity, by name.
    /// </summary>
    public class RelationConfigurationCollection : KeyedCollection<string, IRelationConfiguration>
    {
        /// <summary>
        /// The key is read when an item is added, so Name must be set before adding. A later rename
        /// does not move the item to its new key. Adding a second relation with the same name
        /// throws an ArgumentException.
        /// </summary>
        protected override string GetKeyForItem(IRelationConfiguration item)
        {
            return item.Name;
        }
    }
}
