/*
 * A tree node that records a POCO type name and a list of property-to-field name pairs, taking its
 * name from a rowset tree node. Building from a node gives an empty list and a null POCO. Clone
 * gives a new list with every PropField cloned, so edits to the copy's pairs leave the source's
 * pairs as they were.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace DalteRia.Wizard.Generator.Info
{
    public class InfoNodeEDMX : InfoNodeBase
    {
        public string POCO;

        public List<PropField> PropFields { get; private set; }

        /// <summary>
        /// Links a property name to a field name; either may be null, since nothing checks the
        /// arguments.
        /// </summary>
        public class PropField : ICloneable
        {
            public string PropName;
            public string FieldName;

            public PropField(string strPropName, string strFieldName)
            {
                PropName = strPropName;
                FieldName = strFieldName;
            }

            public PropField(PropField source)
            {
                PropName = source.PropName;
                FieldName = source.FieldName;
            }

            #region ICloneable Interface

            public object Clone()
            {
               return new PropField(this);
            }
            #endregion
        }
        
        #region Constructor

        /// <summary>
        /// A null transNode gives the base an empty name instead of throwing. The 10 is only the
        /// list's starting capacity, not a limit.
        /// </summary>
        public InfoNodeEDMX(RowsetTreeDefNode transNode) : base(null, transNode == null ? "" : transNode.Name)
        {
            this.POCO = null;
            this.PropFields = new List<PropField>(10);
        }

        /// <summary>
        /// Chains with a null node, so it yields an empty name, a null POCO and an empty list.
        /// </summary>
        private InfoNodeEDMX():this((RowsetTreeDefNode)null)
        {
            
        }

        protected InfoNodeEDMX(InfoNodeEDMX source) : base(source)
        {
            this.POCO = source.POCO;

            // Sizes the list to the source count and clones every pair, so the two nodes never
            // share a PropField instance.
            this.PropFields = new List<PropField>(source.PropFields.Count);
            foreach (var fieldPair in source.PropFields)
            {
                this.PropFields.Add((PropField)fieldPair.Clone());
            }
        }

        #endregion

        #region Class InfoNodeBase

        public override object Clone()
        {
            return new InfoNodeEDMX(this);
        }

        #endregion

        public override void ReadXml(XmlReader reader)
        {
            
        }
        public override void WriteXml(XmlWriter writer)
        {
            
        }
    }
}
