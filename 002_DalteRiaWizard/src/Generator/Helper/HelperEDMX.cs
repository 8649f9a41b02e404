using System;
using System.Collections.Generic;
using System.Reflection;
using DalteRia.Toolkit.Remoting.Edmx;
using DalteRia.Wizard.Generator.Info;

namespace DalteRia.Wizard.Generator.Helper
{
    /// <summary>
    /// Entity model specific helper class
    /// </summary>
    public class HelperEDMX : DalteRia.Toolkit.CodeGen.ITemplateHelper, ICloneable
    {
        // *** Local variables ***
        private DalteRia.Toolkit.CodeGen.TemplateParserBase m_templateParser;

        // *** Constructors ***
        /// <summary>
        /// Initializing constructor
        /// </summary>
        public HelperEDMX()
        {
            // NOP
        }

        // Protected constructor for internal use
        protected HelperEDMX(HelperEDMX source)
        {
            // The copy shares the same parser instance as the source.
            TemplateParser = source.TemplateParser;
        }

        // *** ICloneable members ***
        /// <summary>
        /// Clone this object
        /// </summary>
        /// <returns>Clone copy of this object</returns>
        public virtual object Clone()
        {
            return new HelperEDMX(this);
        }

        // *** Public Properties ***
        /// <summary>
        /// Gets/sets internal parser
        /// </summary>
        public DalteRia.Toolkit.CodeGen.TemplateParserBase TemplateParser
        {
            get { return m_templateParser; }
            set { m_templateParser = value; }
        }

        // *** Public functions ***
        /// <summary>
        /// The adaptor file content (.pmbx) for the chosen model: the model's setting, read from
        /// the assembly's entity model resource, with the transaction rowset tree and the POCO
        /// type chosen in the wizard.
        /// </summary>
        public static string GetEDMXModelAdaptor(InfoEDMX edmxInfo)
        {
            Assembly assem = Assembly.LoadFrom(edmxInfo.AssemblyFileFullPath);
            ModelSetting model = ModelFinder.LoadModelSettingFromEdmxResource(assem, edmxInfo.ModelName);
            model.TransactionRowsetTreeName = edmxInfo.TransRowsetTreeDefName;
            model.PocoTypeFullName = edmxInfo.PocoTypeFullName;
            return model.Serialize();
        }

        /// <summary>
        /// Compares a POCO type with a rowset tree through the model's mapping. Returns one node
        /// per rowset tree node, depth first, each with its class and its property-field pairs.
        /// Critical: a node with no class, a field with no property. Minor: a node whose class has
        /// properties that match no field.
        /// </summary>
        public static List<InfoNodeEDMX> GetDiffWithModel(Type typePoco, RowsetTreeDef rowsetTreeDef, ModelSetting model,
            out int nCriticalNode, out int nMinorNode, out int nCriticalField)
        {
            List<InfoNodeEDMX> listNodeInfo = new List<InfoNodeEDMX>();
            nCriticalNode = 0;
            nMinorNode = 0;
            nCriticalField = 0;

            if (typePoco != null && rowsetTreeDef != null && model != null && rowsetTreeDef.Nodes.Count > 0)
            {
                PocoMemberBinderEdmx binder = new PocoMemberBinderEdmx(model);
                List<RowsetTreeDefNode> listNodes = new List<RowsetTreeDefNode>();
                List<Type> listTypes = new List<Type>();
                binder.GetNodeMatchingInfo(rowsetTreeDef.Nodes[0], typePoco, listNodes, listTypes);

                for (int i = 0; i < listNodes.Count; i++)
                {
                    InfoNodeEDMX nodeInfo = new InfoNodeEDMX(listNodes[i]);
                    nodeInfo.TransactionNode = listNodes[i];
                    listNodeInfo.Add(nodeInfo);

                    if (listTypes[i] == null)
                    {
                        nCriticalNode++;
                        continue;
                    }

                    nodeInfo.POCO = listTypes[i].FullName;
                    nodeInfo.IsPresent = true;

                    List<FieldDef> listFieldDefs = new List<FieldDef>();
                    List<string> listProps = new List<string>();
                    binder.GetPropMatchingInfo(listNodes[i], listTypes[i], listFieldDefs, listProps);

                    bool bUnmatchedProp = false;
                    for (int j = 0; j < listFieldDefs.Count; j++)
                    {
                        if (listFieldDefs[j] == null)
                            bUnmatchedProp = true;
                        else if (listProps[j] == null)
                            nCriticalField++;

                        nodeInfo.PropFields.Add(new InfoNodeEDMX.PropField(listProps[j], listFieldDefs[j] == null ? null : listFieldDefs[j].Name));
                    }
                    if (bUnmatchedProp)
                        nMinorNode++;
                }
            }
            return listNodeInfo;
        }
    }
}
