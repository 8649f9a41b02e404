using System;
using System.Collections.Generic;

namespace DalteRia.Toolkit.Remoting.Edmx
{
    /// <summary>
    /// How the entity of one table maps to it: its properties by column, and its navigation
    /// properties by the table of the entities they lead to.
    /// </summary>
    public class EntityMapping
    {
        public EntityMapping()
        {
            ColumnToProperty = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            TableToProperty = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        }

        public Dictionary<string, string> ColumnToProperty { get; private set; }

        public Dictionary<string, List<string>> TableToProperty { get; private set; }

        internal void AddChildProperty(string strTableName, string strProperty)
        {
            List<string> listProperties;
            if (!TableToProperty.TryGetValue(strTableName, out listProperties))
            {
                listProperties = new List<string>();
                TableToProperty.Add(strTableName, listProperties);
            }
            if (!listProperties.Contains(strProperty))
                listProperties.Add(strProperty);
        }
    }
}
