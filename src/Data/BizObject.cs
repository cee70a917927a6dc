/*
 * Serializable data holders for the GUI. BizObject gathers connection settings, two DataTables and
 * three lists of RankType, Rank and PartitionTable items. The three item classes implement
 * INotifyPropertyChanged: every property setter stores its value and then raises PropertyChanged
 * with the property's name, so bound controls can refresh. Constructors write the backing fields
 * directly, so building an item raises no event. Items refer to each other only through matching
 * strings, not object references.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel;

namespace Cynolix.DbPartitioning.Gui.Data
{
    [Serializable]
    public class BizObject
    {
        /// <summary>
        /// Both tables start null and stay null until something assigns them, so readers must check
        /// before use.
        /// </summary>
        public System.Data.DataTable tables = null;
        public System.Data.DataTable columns = null;

        /// <summary>
        /// Connection settings default to empty strings rather than null, so they can be
        /// concatenated or bound without a null check.
        /// </summary>
        public String server = "";
        public String username = "";
        public String password = "";
        public String database = "";
        /// <summary>
        /// The lists are created with the object, so callers can add items at once.
        /// PartitionTable.RankType and Rank.RankType are plain strings, not references to RankType
        /// items, so renaming a RankType's Name leaves those strings unchanged.
        /// </summary>
        public List<RankType> listRankType = new List<RankType>();
        public List<Data.Rank> listRank = new List<Rank>();
        public List<Data.PartitionTable> listPartition = new List<PartitionTable>();

    }

    [Serializable]
    public class PartitionTable : INotifyPropertyChanged
    {
        private String _TableName;
        private String _PartitionKey;
        private String _RankType;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The event is null while nothing is subscribed, so the check prevents a
        /// NullReferenceException. The name passed must match the property name exactly, or a
        /// binding listening for that property will not refresh.
        /// </summary>
        private void NotifyPropertyChanged(String name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        /// <summary>
        /// Assigns the backing fields and skips the setters, so no PropertyChanged fires during
        /// construction.
        /// </summary>
        public PartitionTable(string tablename, string partitonkey, string ranktype)
        {
            _TableName = tablename;
            _PartitionKey = partitonkey;
            _RankType = ranktype;
        }
        public String TableName
        {
            get
            {
                return _TableName;
            }
            set
            {
                _TableName = value;
                // Raised on every assignment, including when the new value equals the old one.
                NotifyPropertyChanged("TableName");
            }
        }

        public String PartitionKey
        {
            get
            {
                return _PartitionKey;
            }
            set
            {
                _PartitionKey = value;
                NotifyPropertyChanged("PartitionKey");
            }
        }

        public String RankType
        {
            get
            {
                return _RankType;
            }
            set
            {
                _RankType = value;
                NotifyPropertyChanged("RankType");
            }
        }
    }

    [Serializable]
    public class Rank : INotifyPropertyChanged
    {
        private String _RankType;
        private String _RankValue;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Like the other item constructors, this writes the fields directly and raises no change
        /// events.
        /// </summary>
        public Rank(string ranktype, string rankvalue)
        {
            _RankType = ranktype;
            _RankValue = rankvalue;
        }
        public String RankType
        {
            get
            {
                return _RankType;
            }
            set
            {
                _RankType = value;
                NotifyPropertyChanged("RankType");
            }
        }
        public String RankValue
        {
            get
            {
                return _RankValue;
            }
            set
            {
                _RankValue = value;
                NotifyPropertyChanged("RankValue");
            }
        }
        /// <summary>
        /// Same null-guarded raise as in PartitionTable; each item class keeps its own copy.
        /// </summary>
        private void NotifyPropertyChanged(String name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }

    [Serializable]
    public class RankType : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private String _Name;
        public String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
                NotifyPropertyChanged("Name");
            }
        }
        /// <summary>
        /// Stores the name without raising Name changed; only later assignments through the
        /// property notify.
        /// </summary>
        public RankType(string name)
        {
            _Name = name;
        }

        private void NotifyPropertyChanged(String name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }


}
