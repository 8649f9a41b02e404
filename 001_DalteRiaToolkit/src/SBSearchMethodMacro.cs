/*
 * Wraps a Macro as a search method that stores its parameter values and runs the macro through an
 * ISBDataAccess. Custom serialization stores only the macro's unique name and the value array;
 * deserialization looks the macro up again in an Application's Macros. Equality compares the macro
 * instance by reference and the values one by one, and the hash uses the same two inputs.
 */
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using System;
using System.Xml.Serialization;

namespace DalteRia.Toolkit
{
  [Serializable]
  public class SBSearchMethodMacro : ISBSearchMethod, ISerializable
  {
    private string[] m_arrParamValue;
    private Macro m_macro;
    public Macro Macro
    {
      get { return m_macro; }
      private set { m_macro = value; }
    }
    public SBSearchMethodMacro(Macro macro)
    {
      this.Macro = macro;
      // Starts with an empty array rather than null, so Execute works on a macro with no arguments
      // without setting values first.
      m_arrParamValue = new string[0];
    }
    protected SBSearchMethodMacro(SerializationInfo info, StreamingContext context)
    {
      // Uses the Application passed in the streaming context when there is one, otherwise
      // Application.GetApplication().
      Application app = (context.Context != null && context.Context is Application ? 
                         (Application)context.Context : Application.GetApplication());
      // The "Name" key must match the one written in GetObjectData, and it holds UniqueName, so
      // the lookup goes by unique name.
      this.Macro = app.Macros[info.GetString("Name")];
      this.m_arrParamValue = (string[])(info.GetValue("m_arrParamValue", typeof(string[])));
    }
    void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("Name", this.Macro.UniqueName);
      info.AddValue("m_arrParamValue", m_arrParamValue);
    }

    #region ISBSearchMethod Members
    public string Description
    {
      get { return this.Macro.Description; }
    }
    public string Name
    {
      get { return this.Macro.UniqueName; }
    }
    public bool HasArguments
    {
      get { return this.Macro.Arguments.Count > 0; }
    }
    public string[] ParamValueArray
    {
      get{ return m_arrParamValue; }
      // Replaces the array only when a different instance is given; the array is kept by reference
      // and not copied.
      set{ if(!Object.ReferenceEquals(m_arrParamValue, value)) { m_arrParamValue = value;} }
    }
    public int Execute(RowsetTree rsTreeSB, RowsetTreeDef rsTreeDefTrans, 
                       SBFilterClause filterClauseGlobal, ISBDataAccess sbDataAccess)
    {
      int iRead;
      string[] arrParamValue = this.ParamValueArray;
      // Null is possible only after the setter was given null, since the constructors assign an
      // array.
      if(arrParamValue == null)
      {
        throw new ArgumentNullException("ParamValueArray must be set prior calling the execute");
      }
      Macro macro = this.Macro;
      // The count returned by ReadUsingMacro is passed back as the result.
      iRead = sbDataAccess.ReadUsingMacro(rsTreeSB, rsTreeDefTrans, filterClauseGlobal, macro, arrParamValue);
      return iRead;
    }
    #endregion
    /// <summary>
    /// Forces "valueEquals" semantics; by default, referenceEquals semantics are
    /// employed.
    /// </summary>
    /// <param name="obj">The object against which we should test equality.</param>
    /// <returns>Whether the SBSearchMethodMacro objects are equal according to valueEquals semantics.</returns>    
    public override bool Equals(object obj)
    {
      SBSearchMethodMacro sc = obj as SBSearchMethodMacro;
      bool bRes;
      int iNbParamValue = 0, iOtherNbParamValue = 0;
      if (sc == null)
      {
        bRes = false;
      }
      else
      {
        // A null array counts as length zero, so null and an empty array compare equal.
        if (this.ParamValueArray != null)
        {
          iNbParamValue = this.ParamValueArray.Length;
        }
        if (sc.ParamValueArray != null)
        {
          iOtherNbParamValue = sc.ParamValueArray.Length;
        }

        // Macro identity is required; two distinct Macro objects with the same name are not equal.
        if (!object.ReferenceEquals(this.Macro, sc.Macro) ||
            iOtherNbParamValue != iNbParamValue)
        {
          bRes = false;
        }
        else
        {
          bRes = true;
          for (int i = 0; i < iNbParamValue && bRes; i++)
          {
            // String != compares by value, e.g. {"A","B"} equals {"A","B"} but not {"B","A"}.
            if (this.ParamValueArray[i] != sc.ParamValueArray[i])
            {
              bRes = false;
            }
          }
        }
      }
      return bRes;
    }
    /// <summary>
    /// A hash function for SBSearchMethodMacro.
    /// </summary>
    /// <returns>The hash code.</returns>
    public override int GetHashCode()
    {
      // Based on the macro instance and the number of values, both of which Equals compares.
      int iNbParamValue = (this.ParamValueArray != null ? this.ParamValueArray.Length : 0);
      // RuntimeHelpers.GetHashCode hashes the Macro by identity, matching the ReferenceEquals test
      // in Equals.
      return RuntimeHelpers.GetHashCode(this.Macro) ^ iNbParamValue;
    }
  }
}
