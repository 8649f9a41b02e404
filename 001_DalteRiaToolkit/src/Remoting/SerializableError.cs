using System;

namespace DalteRia.Toolkit.Remoting
{
    /// <summary>
    /// This class is similar to DalteRia.Error and acts as a data container to hold
    /// error information that can be serialized.
    /// </summary>
    /// 
    [Serializable]
    public class SerializableError
    {
        public ErrorLevel Level;
        public int Number;
        public string Msg;
        public string Source;
        public ObjType ObjType;
        public string ObjName;

        /// <summary>
        /// Constructor - SerializableError using strings rather than DalteRiaObjects.
        /// </summary>
        public SerializableError(ErrorLevel Level, int Number, string Msg, string Source, ObjType ObjType, string ObjName)
        {
            this.Level = Level;
            this.Number = Number;
            this.Msg = Msg;
            this.Source = Source;
            this.ObjType = ObjType;
            this.ObjName = ObjName;
        }

        /// <summary>
        /// Constructor - SerializableError using DalteRiaObject.
        /// </summary>
        public SerializableError(ErrorLevel Level, int Number, string Msg, string Source, ObjType ObjType, DalteRiaObject Obj) : this(Level, Number, Msg, Source, ObjType, "")
        {
            // The object is turned into a name string so the error can be serialized; AddToErrors
            // resolves the name back into an object on the client.
            switch (ObjType)
            {
                case ObjType.Atom:
                    // Every Atom error carries this same fixed name, whatever the object.
                    ObjName = "CPIC";
                    break;

                case ObjType.Field:
                    FieldDef fldDef = Obj as FieldDef;
                    // Field names use "RowsetDefName.FieldName", which AddToErrors splits on the
                    // dot.
                    ObjName = fldDef == null ? "" : fldDef.RowsetDef.Name + "." + fldDef.Name;
                    break;

                case ObjType.Rowset:
                    Rowset rowset = Obj as Rowset;
                    ObjName = rowset == null ? "" : rowset.RowsetDef.Name;
                    break;

                case ObjType.RowsetDef:
                    RowsetDef rowsetDef = Obj as RowsetDef;
                    ObjName = rowsetDef == null ? "" : rowsetDef.Name;
                    break;

                case ObjType.RowsetTree:
                    RowsetTreeDef rsTreeDef = Obj as RowsetTreeDef;
                    ObjName = rsTreeDef == null ? "" : rsTreeDef.Name;
                    break;

                case ObjType.SqlCommand:
                    SqlCommand sqlCmd = Obj as SqlCommand;
                    ObjName = sqlCmd == null ? "" : sqlCmd.ExternalCommand;
                    break;
            }
        }


        /// <summary>
        /// Constructor - SerializableError using DalteRia.Error.
        /// </summary>
        public SerializableError(Error err) : this(err.Level, err.Number, err.Msg, err.Source, err.ObjType, err.Obj() as DalteRiaObject)
        {
        }


        /// <summary>
        /// Method converts SerializableError to DalteRia.Error and adds it
        /// to the error list in the DalteRia.Application object.
        /// </summary>
        public virtual Error AddToErrors(Application app)
        {
            Error err;

            ObjType theObjType = ObjType;
            object theObj = null;   // For an object parameter such as Obj, the natural default is <null>
            try
            {
                switch (ObjType)
                {
                    case ObjType.Field:
                        // A name with no dot or more than one dot resolves to no object, and the
                        // error is then added with a null object.
                        string[] arrNames = ObjName.Split(new char[] { '.' });
                        if (arrNames.Length == 2)
                        {
                            RowsetDef rowsetDef = app.RowsetDefs[arrNames[0]];
                            if (rowsetDef != null)
                                theObj = rowsetDef.FieldDefs[arrNames[1]];
                        }
                        break;

                    case ObjType.Rowset:
                        // A rowset cannot be found again by name on the client, so it is reported
                        // as its RowsetDef.
                        theObjType = ObjType.RowsetDef;
                        theObj = app.RowsetDefs[ObjName];
                        break;

                    case ObjType.RowsetDef:
                        theObj = app.RowsetDefs[ObjName];
                        break;

                    case ObjType.RowsetTree:
                        theObj = app.RowsetTreeDefs[ObjName];
                        break;

                        // No actions taken for SqlCommand and Atom.
                        // There two cases we would like to use default Obj (null)
                        // instead of resolving referring object from the String data.
                }
            }
            catch
            {
                // Don't become too paranoid about errors.
                // The most important part of this method is transferring back error message
                // from app domain into local domain.
            }

            // Resolving the object can fail; the message is still added, in the worst case with a
            // null object.
            err = app.Errors.Add(Number, Level, Msg, Source, theObjType, theObj);
            return err;
        }
    }
}
