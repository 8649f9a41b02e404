/*
 * Binds rowset and field definitions to members of POCO types by name, using the table mapping
 * from a ModelSetting. Field values resolve through a per-table column-to-property dictionary and
 * fall back to the physical column name. Child rowsets resolve through the parent table's
 * table-to-property lists. Line state always uses the name "State", and field state has no member.
 * GetNodeMatchingInfo walks a rowset tree alongside the POCO types and flattens both into
 * index-aligned lists. GetPropMatchingInfo pairs a node's FieldDefs with member names, then
 * appends public members that nothing else claimed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DalteRia.Remoting;

namespace DalteRia.Toolkit.Remoting.Edmx
{
    public class PocoMemberBinderEdmx : PocoMemberBinderBase
    {
        /// <summary>
        /// Keyed by table name; it holds whatever ModelSetting.TableMapping returned at
        /// construction and is only read afterwards.
        /// </summary>
        private Dictionary<string, EntityMapping> m_dictTableName;

        public PocoMemberBinderEdmx(ModelSetting modelSetting)
        {
            if (modelSetting == null)
            {
                throw new ArgumentNullException("modelSetting");
            }

            this.ModelSetting = modelSetting;
            m_dictTableName = ModelSetting.TableMapping;
        }

        public PocoMemberBinderEdmx(Assembly assem, string strResName)
        {
            // A null result from DeserializeFromResource is reported as a missing resource, so a
            // constructed instance always has a ModelSetting.
            this.ModelSetting = ModelSetting.DeserializeFromResource(assem, strResName);
            if (ModelSetting == null)
            {
                throw new ArgumentException("Resource not found", "strResName");
            }

            m_dictTableName = ModelSetting.TableMapping;
        }

        public ModelSetting ModelSetting { get; private set; }

        protected override string GetFieldStateMemberName(Type typePoco, FieldDef fldDef)
        {
            // Returning null names no state member for any field.
            return null;
        }

        protected override string GetFieldValueMemberName(Type typePoco, FieldDef fldDef)
        {
            string strMemberName;
            string strTblName = fldDef.TableName;
            string strColName = fldDef.ColPhysName;
            EntityMapping map;
            // Example: table "ORDERS", column "CUST_ID". If ORDERS has no mapping, or its mapping
            // lacks CUST_ID, the result is "CUST_ID" itself; otherwise it is the mapped property
            // name.
            if (!m_dictTableName.TryGetValue(strTblName, out map))
            {
                strMemberName = strColName;
            }
            else
            {
                if (!map.ColumnToProperty.TryGetValue(strColName, out strMemberName))
                {
                    strMemberName = strColName;
                }
            }

            return strMemberName;
        }

        protected override string GetLineStateMemberName(Type typePoco)
        {
            // Every POCO type's line state is looked up under this fixed name.
            return "State";
        }

        /// <summary>
        /// With a null list, the node's AlternateName is returned unchecked. Otherwise it returns
        /// the list entry equal to AlternateName ignoring case, keeping the entry's own casing:
        /// list {"Lines","OldLines"} with alternate "lines" gives "Lines". No match throws.
        /// </summary>
        protected virtual string ResolveRowsetMemberName(RowsetTreeDefNode node,
                                                         List<string> lstProperties)
        {
            string strMemberName;

            string strAlternateName = node.AlternateName;

            if (lstProperties == null)
            {
                strMemberName = strAlternateName;
            }
            else
            {
                strMemberName = lstProperties.FirstOrDefault(prop => prop.Equals(strAlternateName,
                                                                                 StringComparison.OrdinalIgnoreCase));
                if (string.IsNullOrEmpty(strMemberName))
                {
                    throw new Exception("Cannot find rowset member name for node: " + node.Name);
                }
            }

            return strMemberName;
        }

        protected override string GetRowsetMemberName(Type typePoco, RowsetTreeDefNode node)
        {
            string strMemberName = null;

            // A node whose parent is not a RowsetTreeDefNode, such as the root, gets no member
            // name and null is returned.
            RowsetTreeDefNode parent = node.Parent as RowsetTreeDefNode;
            if (parent != null)
            {
                string strParentTblName = parent.RowsetDef.TableName;
                string strTblName = node.RowsetDef.TableName;
                EntityMapping map;

                List<string> lstProperties;
                // An unmapped parent table leaves the result null.
                if (m_dictTableName.TryGetValue(strParentTblName, out map))
                {
                    map.TableToProperty.TryGetValue(strTblName, out lstProperties);
                    // A mapped parent with no entry for this child table falls back to the bare
                    // AlternateName.
                    if (lstProperties == null)
                    {
                        strMemberName = ResolveRowsetMemberName(node, null);
                    }
                    else
                    {
                        int nCount = lstProperties.Count;
                        // A count of zero leaves null. A single entry is used without comparing it
                        // to AlternateName. Several entries are told apart by AlternateName.
                        if (nCount == 1)
                        {
                            strMemberName = lstProperties[0];
                        }
                        else if (nCount > 1)
                        {
                            strMemberName = ResolveRowsetMemberName(node, lstProperties);
                        }
                    }
                }
            }

            return strMemberName;
        }

        /// <summary>
        /// Preorder depth-first: the node and its type are added before its children. This keeps
        /// listTypes[i] the POCO type for listNodes[i]. A null type propagates, so every descendant
        /// of an unmatched node also gets null.
        /// </summary>
        public void GetNodeMatchingInfo(RowsetTreeDefNode node, Type typePOCO,
                                        List<RowsetTreeDefNode> listNodes, List<Type> listTypes)
        {
            listNodes.Add(node);
            listTypes.Add(typePOCO);

            foreach (RowsetTreeDefNode subNode in node.Nodes)
            {
                MemberInfo mbrInfo = (typePOCO == null) ? null : GetRowsetMember(typePOCO, subNode);
                Type typeSub;
                if (mbrInfo == null)
                {
                    typeSub = null;
                }
                else
                {
                    // Anything that is not a FieldInfo is cast as a PropertyInfo.
                    if (mbrInfo is FieldInfo)
                    {
                        typeSub = ((FieldInfo) mbrInfo).FieldType;
                    }
                    else
                    {
                        typeSub = ((PropertyInfo) mbrInfo).PropertyType;
                    }

                    bool bIsCollection;

                    // A member typed ICollection<OrderLine> matches directly. List<OrderLine> does
                    // not, so GetInterface finds ICollection<OrderLine> and that interface is used
                    // instead. Either way the element type OrderLine becomes the child's type. A
                    // non-collection member keeps its own type.
                    if (typeSub.IsGenericType &&
                        typeSub.GetGenericTypeDefinition() == typeof (ICollection<>))
                    {
                        bIsCollection = true;
                    }
                    else
                    {
                        Type typeInterface = typeSub.GetInterface(typeof (ICollection<>).FullName);
                        if (typeInterface != null)
                        {
                            bIsCollection = true;
                            typeSub = typeInterface;
                        }
                        else
                        {
                            bIsCollection = false;
                        }
                    }

                    if (bIsCollection)
                    {
                        // Index 0 is safe here because ICollection<> has exactly one type
                        // argument.
                        typeSub = typeSub.GetGenericArguments()[0];
                    }

                }

                GetNodeMatchingInfo(subNode, typeSub, listNodes, listTypes);
            }
        }

        /// <summary>
        /// Appends to listFieldDef and listProp in step so they stay index-aligned. First comes one
        /// entry per FieldDef, holding the value member's name or null. Then comes one entry per
        /// public instance property or field not yet claimed, paired with a null FieldDef.
        /// lstFoundProps records every name already accounted for.
        /// </summary>
        public void GetPropMatchingInfo(RowsetTreeDefNode node, Type typePOCO,
                                        List<FieldDef> listFieldDef, List<string> listProp)
        {
            List<string> lstFoundProps = new List<string>();

            foreach (FieldDef fldDef in node.RowsetDef.FieldDefs)
            {
                MemberInfo mbrInfoValue = GetFieldValueMember(typePOCO, fldDef);
                // State member names are recorded only as claimed; they never get an entry of
                // their own in listProp.
                MemberInfo mbrInfoState = GetFieldStateMember(typePOCO, fldDef);

                listFieldDef.Add(fldDef);
                if (mbrInfoValue == null)
                {
                    listProp.Add(null);
                }
                else
                {
                    listProp.Add(mbrInfoValue.Name);
                    lstFoundProps.Add(mbrInfoValue.Name);
                }
                if (mbrInfoState != null)
                {
                    lstFoundProps.Add(mbrInfoState.Name);
                }
            }

            // Child rowset members are claimed so they are not appended later as plain properties.
            foreach (RowsetTreeDefNode innerNode in node.Nodes)
            {
                MemberInfo mbrInfo = GetRowsetMember(typePOCO, innerNode);
                if (mbrInfo != null)
                {
                    lstFoundProps.Add(mbrInfo.Name);
                }
            }

            // The line-state member is claimed the same way.
            MemberInfo mbrInfoLineState = GetLineStateMember(typePOCO);
            if (mbrInfoLineState != null)
            {
                lstFoundProps.Add(mbrInfoLineState.Name);
            }

            PropertyInfo[] arrProps = typePOCO.GetProperties(BindingFlags.Instance |
                                                             BindingFlags.Public |
                                                             BindingFlags.FlattenHierarchy);
            string strMemberName;
            foreach (PropertyInfo propInfo in arrProps)
            {
                strMemberName = propInfo.Name;
                // The name check is case-sensitive. Adding each appended name to lstFoundProps
                // means one that also comes back from GetFields is not added twice.
                if (!lstFoundProps.Contains(strMemberName))
                {
                    listFieldDef.Add(null);
                    listProp.Add(strMemberName);
                    lstFoundProps.Add(strMemberName);
                }
            }

            // Public fields go through the same check after properties, so properties come first
            // in the appended part.
            FieldInfo[] arrFields = typePOCO.GetFields(BindingFlags.Instance |
                                                       BindingFlags.Public |
                                                       BindingFlags.FlattenHierarchy);

            foreach (FieldInfo fieldInfo in arrFields)
            {
                strMemberName = fieldInfo.Name;
                if (!lstFoundProps.Contains(strMemberName))
                {
                    listFieldDef.Add(null);
                    listProp.Add(strMemberName);
                    lstFoundProps.Add(strMemberName);
                }
            }
        }
    }
}
