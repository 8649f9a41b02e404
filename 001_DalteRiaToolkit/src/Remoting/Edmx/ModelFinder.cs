using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace DalteRia.Toolkit.Remoting.Edmx
{
    /// <summary>
    /// Finds the entity models embedded in an assembly (the Name.csdl, Name.ssdl and Name.msl
    /// resources an entity data model compiles to) and maps them to the tables of a rowset tree.
    /// </summary>
    public static class ModelFinder
    {
        /// <summary>
        /// The names of the models whose conceptual and mapping parts the assembly holds.
        /// </summary>
        public static List<string> BuildModelListFromResource(Assembly assem)
        {
            string[] arrResNames = assem.GetManifestResourceNames();
            return arrResNames.Where(name => name.EndsWith(".csdl", StringComparison.OrdinalIgnoreCase))
                              .Select(name => name.Substring(0, name.Length - 5))
                              .Where(model => arrResNames.Contains(model + ".msl"))
                              .ToList();
        }

        /// <summary>
        /// The mapping of a model: each entity's properties by the columns of its table (from the
        /// mapping part) and its navigation properties by the table they lead to (from the conceptual
        /// part); null when the assembly does not hold the model.
        /// </summary>
        public static ModelSetting LoadModelSettingFromEdmxResource(Assembly assem, string strModelName)
        {
            XElement csdl = LoadPart(assem, strModelName, ".csdl");
            XElement msl = LoadPart(assem, strModelName, ".msl");
            if (csdl == null || msl == null)
                return null;
            XElement ssdl = LoadPart(assem, strModelName, ".ssdl");

            ModelSetting setting = new ModelSetting();
            setting.AssemblyFilePath = assem.Location;
            setting.ModelName = strModelName;

            // Store entity set -> table, when the store part names the tables.
            Dictionary<string, string> dictSetToTable = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (ssdl != null)
            {
                foreach (XElement set in Descendants(ssdl, "EntitySet"))
                    dictSetToTable[(string)set.Attribute("Name")] = ((string)set.Attribute("Table")) ?? (string)set.Attribute("Name");
            }

            // Entity type -> table, and the column mapping of each table.
            Dictionary<string, string> dictTypeToTable = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (XElement typeMapping in Descendants(msl, "EntityTypeMapping"))
            {
                string strTypeName = LocalTypeName((string)typeMapping.Attribute("TypeName"));
                foreach (XElement fragment in Descendants(typeMapping, "MappingFragment"))
                {
                    string strSet = (string)fragment.Attribute("StoreEntitySet");
                    string strTable;
                    if (!dictSetToTable.TryGetValue(strSet, out strTable))
                        strTable = strSet;
                    dictTypeToTable[strTypeName] = strTable;
                    EntityMapping map = setting.GetMapping(strTable);
                    foreach (XElement scalar in Descendants(fragment, "ScalarProperty"))
                        map.ColumnToProperty[(string)scalar.Attribute("ColumnName")] = (string)scalar.Attribute("Name");
                }
            }

            // Navigation properties, through the ends of their associations.
            foreach (XElement entityType in Descendants(csdl, "EntityType"))
            {
                string strTable;
                if (!dictTypeToTable.TryGetValue((string)entityType.Attribute("Name"), out strTable))
                    continue;
                foreach (XElement navigation in Descendants(entityType, "NavigationProperty"))
                {
                    XElement association = Descendants(csdl, "Association").FirstOrDefault(a =>
                        (string)a.Attribute("Name") == LocalTypeName((string)navigation.Attribute("Relationship")));
                    XElement end = association == null ? null : Descendants(association, "End").FirstOrDefault(e =>
                        (string)e.Attribute("Role") == (string)navigation.Attribute("ToRole"));
                    string strTargetTable;
                    if (end != null && dictTypeToTable.TryGetValue(LocalTypeName((string)end.Attribute("Type")), out strTargetTable))
                        setting.GetMapping(strTable).AddChildProperty(strTargetTable, (string)navigation.Attribute("Name"));
                }
            }
            return setting;
        }

        /// <summary>
        /// The types of the assembly that can stand for the root of the rowset tree: those with a
        /// public property or field for each mapped column of the root node's table.
        /// </summary>
        public static List<Type> FindTypesForRowsetTree(Assembly assem, RowsetTreeDef rowsetTreeDef, ModelSetting modelSetting)
        {
            List<Type> listTypes = new List<Type>();
            EntityMapping map;
            if (rowsetTreeDef.Nodes.Count == 0 ||
                !modelSetting.TableMapping.TryGetValue(rowsetTreeDef.Nodes[0].RowsetDef.TableName, out map) ||
                map.ColumnToProperty.Count == 0)
                return listTypes;

            Type[] arrTypes;
            try
            {
                arrTypes = assem.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                arrTypes = ex.Types.Where(t => t != null).ToArray();
            }
            foreach (Type type in arrTypes)
            {
                if (type.IsClass && !type.IsAbstract &&
                    map.ColumnToProperty.Values.All(prop => type.GetProperty(prop) != null || type.GetField(prop) != null))
                    listTypes.Add(type);
            }
            return listTypes;
        }

        private static XElement LoadPart(Assembly assem, string strModelName, string strExtension)
        {
            using (Stream stream = assem.GetManifestResourceStream(strModelName + strExtension))
            {
                return stream == null ? null : XDocument.Load(stream).Root;
            }
        }

        private static IEnumerable<XElement> Descendants(XElement elem, string strLocalName)
        {
            return elem.Descendants().Where(d => d.Name.LocalName == strLocalName);
        }

        /// <summary>
        /// "Model.Order" or "IsTypeOf(Model.Order)" gives "Order".
        /// </summary>
        private static string LocalTypeName(string strTypeName)
        {
            if (strTypeName == null)
                return "";
            strTypeName = strTypeName.Replace("IsTypeOf(", "").TrimEnd(')');
            return strTypeName.Substring(strTypeName.LastIndexOf('.') + 1);
        }
    }
}
