/*
 * Stores the mapping of an entity model to table names, with the assembly path, model name,
 * transaction rowset tree name and POCO type name. DeserializeFromResource reads it from an XML
 * manifest resource, and Serialize writes the same XML shape back. Both DeserializeFromResource
 * and ModelFinder build table entries through GetMapping, which finds or creates the EntityMapping
 * for a table name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace DalteRia.Toolkit.Remoting.Edmx
{
    /// <summary>
    /// The mapping of an entity model to the tables of a rowset tree, kept as an XML resource:
    /// &lt;ModelSetting AssemblyFilePath="" ModelName="" TransactionRowsetTreeName="" PocoTypeFullName=""&gt;
    ///   &lt;Table Name="ORDERS"&gt;
    ///     &lt;Column Name="ORDERID" Property="OrderId" /&gt;
    ///     &lt;Child Table="ORDERLINE" Property="OrderLines" /&gt;
    ///   &lt;/Table&gt;
    /// &lt;/ModelSetting&gt;
    /// </summary>
    public class ModelSetting
    {
        /// <summary>
        /// Every string property starts empty rather than null, so Serialize has a value for each
        /// root attribute.
        /// </summary>
        public ModelSetting()
        {
            AssemblyFilePath = string.Empty;
            ModelName = string.Empty;
            TransactionRowsetTreeName = string.Empty;
            PocoTypeFullName = string.Empty;
            // Table names are keys without regard to case, so "orders" and "ORDERS" share one
            // mapping.
            TableMapping = new Dictionary<string, EntityMapping>(StringComparer.OrdinalIgnoreCase);
        }

        public string AssemblyFilePath { get; set; }
        public string ModelName { get; set; }
        public string TransactionRowsetTreeName { get; set; }
        public string PocoTypeFullName { get; set; }

        /// <summary>
        /// The mapping of each table, by table name.
        /// </summary>
        public Dictionary<string, EntityMapping> TableMapping { get; private set; }

        /// <summary>
        /// Reads the setting from the manifest resource of that name (or ending with ".name"); null
        /// when the assembly has no such resource.
        /// </summary>
        public static ModelSetting DeserializeFromResource(Assembly assem, string strResName)
        {
            // Accepts the exact name, or a name ending in "." plus the given name, so
            // "Setting.xml" finds "App.Resources.Setting.xml"; the first match in the resource
            // list wins.
            string strFound = assem.GetManifestResourceNames().FirstOrDefault(name => name == strResName ||
                name.EndsWith("." + strResName, StringComparison.OrdinalIgnoreCase));
            if (strFound == null)
                return null;

            XElement root;
            using (Stream stream = assem.GetManifestResourceStream(strFound))
            {
                root = XDocument.Load(stream).Root;
            }

            ModelSetting setting = new ModelSetting();
            // A missing attribute casts to null and is stored as "".
            setting.AssemblyFilePath = (string)root.Attribute("AssemblyFilePath") ?? "";
            setting.ModelName = (string)root.Attribute("ModelName") ?? "";
            setting.TransactionRowsetTreeName = (string)root.Attribute("TransactionRowsetTreeName") ?? "";
            setting.PocoTypeFullName = (string)root.Attribute("PocoTypeFullName") ?? "";
            foreach (XElement table in root.Elements("Table"))
            {
                // Repeated Table elements with the same name, in any case, merge into one mapping.
                EntityMapping map = setting.GetMapping((string)table.Attribute("Name"));
                // When a column appears twice, the later Property replaces the earlier one.
                foreach (XElement column in table.Elements("Column"))
                    map.ColumnToProperty[(string)column.Attribute("Name")] = (string)column.Attribute("Property");
                // AddChildProperty groups properties by child table and skips a property already
                // listed.
                foreach (XElement child in table.Elements("Child"))
                    map.AddChildProperty((string)child.Attribute("Table"), (string)child.Attribute("Property"));
            }
            return setting;
        }

        /// <summary>
        /// The XML DeserializeFromResource reads.
        /// </summary>
        public string Serialize()
        {
            // Each child table's property list is written as one Child element per property; two
            // properties leading to ORDERLINE give two Child elements, and reading regroups them.
            XElement root = new XElement("ModelSetting",
                new XAttribute("AssemblyFilePath", AssemblyFilePath),
                new XAttribute("ModelName", ModelName),
                new XAttribute("TransactionRowsetTreeName", TransactionRowsetTreeName),
                new XAttribute("PocoTypeFullName", PocoTypeFullName),
                TableMapping.Select(table => new XElement("Table", new XAttribute("Name", table.Key),
                    table.Value.ColumnToProperty.Select(col => new XElement("Column", new XAttribute("Name", col.Key), new XAttribute("Property", col.Value))),
                    table.Value.TableToProperty.SelectMany(child => child.Value.Select(prop =>
                        new XElement("Child", new XAttribute("Table", child.Key), new XAttribute("Property", prop)))))));
            return root.ToString();
        }

        /// <summary>
        /// Creates and stores an empty mapping on first use, so callers can add columns without
        /// checking first.
        /// </summary>
        internal EntityMapping GetMapping(string strTableName)
        {
            EntityMapping map;
            if (!TableMapping.TryGetValue(strTableName, out map))
            {
                map = new EntityMapping();
                TableMapping.Add(strTableName, map);
            }
            return map;
        }
    }
}
