using System.Collections.Generic;

namespace RalsaZo.Models.Sync
{
    /// <summary>
    /// One table of the local database: its name and its columns in order.
    /// </summary>
    public class TableStructure
    {
        public string Name { get; set; }
        public List<TableColumnDefinition> ColumnDefitions { get; set; }
    }

    /// <summary>
    /// One column as PRAGMA table_info reports it. Type is the declared type token; FullType is the
    /// text used in CREATE TABLE and, when not given, is built from Type and the flags.
    /// </summary>
    public class TableColumnDefinition
    {
        private string fullType;

        public int CID { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public bool NotNull { get; set; }
        public string DefaultValue { get; set; }
        public bool IsPrimaryKey { get; set; }

        public string FullType
        {
            get
            {
                if (fullType != null)
                    return fullType;

                string ret = Type ?? string.Empty;
                if (IsPrimaryKey)
                    ret += " PRIMARY KEY";
                if (NotNull)
                    ret += " NOT NULL";
                if (!string.IsNullOrEmpty(DefaultValue))
                    ret += " DEFAULT " + DefaultValue;
                return ret;
            }
            set { fullType = value; }
        }
    }
}
