/*
 * Turns one or two unbound field accessors, or a FieldDef and a value, into parallel arrays of
 * parameter names and values for one filter operator, and can rewrite that operator.
 * BuildParamList picks the shape from the operator: Between reads two values, IsNull and IsNotNull
 * read none, and every other operator reads one. It resolves the FieldDef through the first
 * accessor's FieldFullName and its Application, then hands off to the one- or two-argument
 * builder.
 */
using System;

namespace DalteRia.Toolkit
{
  public class ParamHelper
  {
    /// <summary>
    /// Joined to the field name to form parameter names, e.g. field "Code" gives "param1_Code" and,
    /// for Between, also "param2_Code".
    /// </summary>
    private const string PARAM1 = "param1_";
    private const string PARAM2 = "param2_";
    private const string WILDCHAR_ANY = "%";
    private const string WILDCHAR_ONE = "_";

    /// <summary>
    /// Read by BuildOneArgument on each call; set from the constructor or the public property.
    /// </summary>
    private bool m_bUseLike;
    public bool UseLike
    {
      get{ return m_bUseLike; }
      set{ m_bUseLike = value; }
    }
    public ParamHelper(bool bUseLike)
    {
      UseLike = bUseLike;
    }
    /// <summary>
    /// The operator is passed by ref because it may be rewritten, and the caller sees the new
    /// value; both output arrays have exactly one element.
    /// </summary>
    private void BuildOneArgument(FieldDef fldDef, ref FilterOp eOperator, 
                          string strParamValue,
                          out string[] arrParamName, out string[] arrParamValue)
    {
      // With UseLike, Equal and Different on character fields become Like and NotLike, but only
      // when the value holds % or _, so a value without wildcards keeps its operator.
      if(UseLike && 
         (eOperator == FilterOp.Equal || eOperator == FilterOp.Different) && 
         (fldDef.Type == FieldType.Char || fldDef.Type == FieldType.VarChar ||
          fldDef.Type == FieldType.LongVarChar) && 
         (strParamValue.IndexOf(WILDCHAR_ANY) != -1 || 
          strParamValue.IndexOf(WILDCHAR_ONE) != -1))
      {
        // The condition above lets only Equal or Different reach here, so the ternary covers both.
        eOperator = (eOperator == FilterOp.Equal ? FilterOp.Like : FilterOp.NotLike);
      }
      arrParamName = new string[] {PARAM1 + fldDef.Name};
      arrParamValue = new string[] {strParamValue};
    }
    /// <summary>
    /// Both names come from the single FieldDef, so the two parameters share one field name and
    /// differ only by prefix.
    /// </summary>
    private void BuildTwoArgument(FieldDef fldDef, 
                          string strParamValue1, string strParamValue2,
                          out string[] arrParamName, out string[] arrParamValue)
    {
      string strFldName = fldDef.Name;
      arrParamName = new string[] {PARAM1 + strFldName, PARAM2 + strFldName};
      arrParamValue = new string[] {strParamValue1, strParamValue2};
    }

    /// <summary>
    /// Throws when the accessor has no FieldFullName; whatever Application.FieldDef returns for the
    /// rowset and field pair is passed back unchanged.
    /// </summary>
    private FieldDef GetFieldDefFromParam(FldControlUtil.IUnboundFldAccess fldParam)
    {
      FldFullName fldFullName = fldParam.FieldFullName;
      if(fldFullName == null)
      {
        throw new ArgumentException("The FieldFullName cannot be null!");
      }
      FieldDef fldDef = fldParam.Application.FieldDef(fldFullName.RowsetName, fldFullName.FieldName);
      return fldDef;
    }
    /// <summary>
    /// Returns false, leaving fldDef and both arrays null, when a needed value is null or empty; a
    /// null accessor that the operator needs throws instead.
    /// </summary>
    public bool BuildParamList(FldControlUtil.IUnboundFldAccess fldParam1, FldControlUtil.IUnboundFldAccess fldParam2, 
                          ref FilterOp eOperator,
                          out FieldDef fldDef,
                          out string[] arrParamName, out string[] arrParamValue)
    {
      string strValue1, strValue2;
      bool bValid = false;
      fldDef = null;
      arrParamName = null;
      arrParamValue = null;
      switch (eOperator)
      {
        case FilterOp.Between :
          if (fldParam1 == null || fldParam2 == null)
          {
            throw new ArgumentException("fldParam1 and fldParam2 cannot be null if you use 'Between' operator");
          }
          strValue1 = fldParam1.IntValue;
          strValue2 = fldParam2.IntValue;
          // Both values must be non-empty, otherwise nothing is built and false is returned.
          if (!String.IsNullOrEmpty(strValue1) && !String.IsNullOrEmpty(strValue2))
          {
            // The FieldDef is taken from the first accessor only.
            fldDef = GetFieldDefFromParam(fldParam1);
            BuildTwoArgument(fldDef, strValue1, strValue2, out arrParamName, out arrParamValue);
            bValid = true;
          }
          break;
        case FilterOp.IsNull :
        case FilterOp.IsNotNull :
          if (fldParam1 == null)
          {
            throw new ArgumentException("fldParam1 cannot be null with this operator");
          }
          // No value is read here, so the result is true with fldDef set but both arrays still
          // null.
          fldDef = GetFieldDefFromParam(fldParam1);
          bValid = true;
          break;
        default :
          if (fldParam1 == null)
          {
            throw new ArgumentException("fldParam1 cannot be null with this operator");
          }
          strValue1 = fldParam1.IntValue;
          if(!String.IsNullOrEmpty(strValue1))
          {
            fldDef = GetFieldDefFromParam(fldParam1);
            BuildOneArgument(fldDef, ref eOperator, strValue1, out arrParamName, out arrParamValue);
            bValid = true;
          }
          break;
      }
      return bValid;
    }
    /// <summary>
    /// Skips accessor lookup and the empty-value check; the caller supplies the FieldDef and the
    /// value directly.
    /// </summary>
    public void BuildSimpleParamList(FieldDef fldDef, string strParamValue, 
                          ref FilterOp eOperator,
                          out string[] arrParamName, out string[] arrParamValue)
    {
      BuildOneArgument(fldDef, ref eOperator, strParamValue, out arrParamName, out arrParamValue);
    }
  }
}
