/*
 * Holds an atom's type and upper-cased name, and raises NameChanged on every property assignment.
 * A TypeConverter is attached so designers can edit and serialize it. The converter parses the
 * "Type.NAME" form produced by ToString back into an instance. It also exposes AtomType and
 * AtomName as expandable sub-properties and rebuilds the object through CreateInstance when one of
 * them is edited. For code generation it emits an InstanceDescriptor that calls the (AtomType,
 * string) constructor.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing.Design;
using System.Reflection;
using System.Globalization;
using System.ComponentModel.Design;
using System.Collections.Generic;

namespace DalteRia.Toolkit
{   
    [TypeConverterAttribute(typeof(AtmFullNameConverter))]
    public class AtmFullName
    {
        #region Property / Event
        public event EventHandler NameChanged;

        #endregion

        public AtmFullName(AtomType eAtomType, string strAtomName)
        {
            m_eAtomType = eAtomType;
            // Names are stored upper-cased, so "title" and "TITLE" denote the same atom; unlike
            // the AtomName setter, this path requires a non-null name.
            m_strAtmName = strAtomName.ToUpper();
        }

        /// <summary>
        /// The default is a Folder atom with an empty name; the converter also returns this for
        /// null or empty input.
        /// </summary>
        public AtmFullName():this(AtomType.Folder, "")
        {
        }

        [Description("Type of the atom"),
        Editor("DalteRia.Toolkit.Designer.AtmControlDesigner+AtmTypeEditor, DalteRia.Toolkit.Designer.V1B", typeof(System.Drawing.Design.UITypeEditor))]
        public AtomType AtomType
        {
            get
            {
                return m_eAtomType;
            }
            set
            {
                m_eAtomType = value;
                // The event fires even when the new value equals the old one, so listeners such as
                // AtmControlUtil clear their cached text on every assignment.
                OnNameChanged(EventArgs.Empty);
            }
        }

        [Description("Name of the atom"),
        Editor("DalteRia.Toolkit.Designer.AtmControlDesigner+AtmNameEditor, DalteRia.Toolkit.Designer.V1B", typeof(System.Drawing.Design.UITypeEditor))]
        public string AtomName
        {
            get
            {
                return m_strAtmName;
            }
            set
            {
                // Null becomes an empty name, and anything else is upper-cased before NameChanged
                // fires.
                m_strAtmName = value == null ? "" : value.ToUpper();
                OnNameChanged(EventArgs.Empty);
            }
        }

        public override string ToString()
        {
            // Produces the form that ConvertFrom parses, e.g. Folder with TITLE gives
            // "Folder.TITLE".
            return AtomType.ToString() + "." + AtomName;
        }

        #region Protected virtual methods
        protected virtual void OnNameChanged(EventArgs e)
        {
            if (NameChanged != null)
                NameChanged(this, e);
        }
        #endregion

        #region Members
        private AtomType m_eAtomType;
        private string m_strAtmName;
        #endregion

        #region Class AtmFullNameConverter - Dynamic Properties Sections

        public class AtmFullNameConverter : TypeConverter
        {
            public override bool CanConvertFrom(ITypeDescriptorContext ctx, Type typeSource)
            {
                bool bCanBeConverted = (typeSource == typeof(string)) ||
                                       base.CanConvertFrom(ctx, typeSource);
                return bCanBeConverted;
            }

            public override bool CanConvertTo(ITypeDescriptorContext ctx, Type typeDestination)
            {
                bool bCanBeConverted;

                // Claiming InstanceDescriptor lets designer serialization ask ConvertTo for one
                // and write a constructor call instead of separate property assignments.
                if (typeDestination == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor))
                {
                    bCanBeConverted = true;
                }
                else
                {
                    bCanBeConverted = base.CanConvertTo(ctx, typeDestination);
                }


                return bCanBeConverted;
            }

            #region ConvertFrom
            public override object ConvertFrom(ITypeDescriptorContext ctx, CultureInfo cultureInfo, object val)
            {
                object obj;

                if (val == null)
                {
                    obj = new AtmFullName();
                }
                else if (val.GetType() == typeof (string))
                {
                    String val2 = val as string;
                    if (val2 != null && val2.Length != 0)
                    {
                        AtomType type;

                        // The first dot splits type from name, so the name may contain dots:
                        // "Folder.A.B" gives type Folder and name "A.B".
                        int nSeparator = val2.IndexOf(".");
                        // Index 0 (".TITLE"), the last index ("Folder.") and -1 (no dot) are all
                        // rejected.
                        if (nSeparator < 1 || nSeparator == val2.Length - 1)
                        {
                            throw new ArgumentException("Invalid object", "value");
                        }

                        // Type parsing ignores case, so "folder.title" is accepted; an unknown
                        // type name makes Enum.Parse throw ArgumentException.
                        type = (AtomType)Enum.Parse(typeof(AtomType), val2.Substring(0, nSeparator), true);
                        obj = new AtmFullName(type, val2.Substring(nSeparator + 1, val2.Length - nSeparator - 1));
                    }
                    else
                    {
                        obj = new AtmFullName();
                    }
                }
                else
                {
                    obj = base.ConvertFrom(ctx, cultureInfo, val);
                }

                return obj;
           }

            
            #endregion

            #region ConvertTo
            public override object ConvertTo(ITypeDescriptorContext ctx, CultureInfo cultureInfo, object val, Type typeDestination)
            {
                object TypeConverted;

                if (typeDestination == null)
                {
                    throw new ArgumentNullException("destinationType");
                }

                if (val == null)
                {
                    // A null value yields "" whatever the destination type.
                    TypeConverted = "";
                }
                else
                {
                    // The check compares the simple type name, not the type itself.
                    if (!val.GetType().Name.Equals("AtmFullName"))
                    {
                        throw new ArgumentException("Invalid object", "value");
                    }

                    if (typeDestination == typeof(string))
                    {
                        TypeConverted = val.ToString();
                    }
                    else if (typeDestination == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor))
                    {
                        Type[] ctor_arg_types = { typeof(AtomType), typeof(string) };
                        ConstructorInfo cnstrInfo;
                        ArrayList attributes;
                        String[] name;

                        // Finds the public (AtomType, string) constructor on the runtime type; its
                        // two arguments are taken back out of the ToString form so the descriptor
                        // rebuilds the same value.
                        cnstrInfo = val.GetType().GetConstructor(ctor_arg_types);
                        attributes = new ArrayList(2);
                        // Split on the first dot of the ToString form; a name with no dot gives only
                        // one part.
                        name = val.ToString().Split(new char[] { '.' }, 2);

                        // Specify atom type
                        attributes.Add((AtomType) Enum.Parse(typeof (AtomType), name[0]));

                        // Specify atom name
                        attributes.Add(name[1]);

                        // Return a dynamic object
                        TypeConverted = new System.ComponentModel.Design.Serialization.InstanceDescriptor(cnstrInfo, attributes);
                    }
                    else
                    {
                        TypeConverted = base.ConvertTo(ctx, cultureInfo, val, typeDestination);
                    }
                }
                return TypeConverted;
            }
            #endregion

            #region CreateInstance
            public override object CreateInstance(ITypeDescriptorContext ctx, IDictionary propValues)
            {
                // A property grid calls this with the current sub-property values after one of
                // them is edited, because GetCreateInstanceSupported returns true; the result is a
                // new instance rather than a modified one.
                object o = new AtmFullName((AtomType)(propValues["AtomType"]), propValues["AtomName"] as string);
                return o;
            }

            public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
            {
               return true;
            }
            #endregion

            #region GetProperties
            public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext ctx, object val, System.Attribute[] attributes)
            {

                PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(typeof(AtmFullName),
                                                                                attributes);

                string[] propNames ={ "AtomType", "AtomName" };
                // Sorting puts AtomType before AtomName in the grid; the collection holds only
                // properties matching the given attributes.
                pdc = pdc.Sort(propNames);

                return pdc;
            }

            public override bool GetPropertiesSupported(ITypeDescriptorContext context)
            {
                // Returning true makes the value expandable in a property grid.
                return true;
            }
            #endregion
        }
        #endregion
    }
}
