using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace DalteRia.Toolkit
{
  // The purpose of this filter clause is:
  // 1) To be able to filter data stored by a DS Entity provider (like using recently used files).
  // 2) To simplify the parameter passing to a SB method (generated or prefill or whatever)
  // A Filter Clause can be composite and embed one or more filter clause 
  
  [Serializable]
  public class SBFilterClause
  {
    // The field name could be prefixed by rowset name
    // (shortcut).field to access a non secondary rowset
    // or named_relation.field to access a secondary rowset
    private string[] m_arrFieldNameArray;

    // The applied filters 
    private FilterOp[] m_arrFilterOpArray; 

    // The parameter value used to filter data
    private string[] m_arrParameterValueArray; 

    // Child filter clause
    private SBFilterClause[] m_arrChildFilterClause;

    // Means that the child clause are combined with an AND (AllCond) or OR (One Rec).
    private FilterAndOr m_eAndOr;

    public string[] FieldNameArray { get { return m_arrFieldNameArray; } }
    public FilterOp[] FilterOpArray { get { return m_arrFilterOpArray; } }
    public string[] ParameterValueArray { get { return m_arrParameterValueArray; } }
    public SBFilterClause[] ChildFilterClause{get{ return m_arrChildFilterClause; }}
    public FilterAndOr AndOr {get { return m_eAndOr; }}

    /// <summary>
    /// A constructor
    /// </summary>
    /// <param name="arrFieldName">Array of rowsetname/fieldname pairs</param>
    /// <param name="arrFilterOp">An equal number of operator</param>
    /// <param name="arrParamValue">The array of parameter value passed as string.</param>
    /// <param name="eAndOr">Specify how the conditions will be combined (AND or OR)</param>

    public SBFilterClause(string[] arrFieldName, FilterOp[] arrFilterOp, string[] arrParamValue, FilterAndOr eAndOr)
    {
      // Arrays are checked for matching lengths in InitFilterClause; the field names and operators
      // are cloned there but the value array is kept by reference.
      InitFilterClause(arrFieldName, arrFilterOp, arrParamValue, null, eAndOr);
    }
    public SBFilterClause(FieldDef[] arrFieldDef, FilterOp[] arrFilterOp, string[] arrParamValue, FilterAndOr eAndOr)
    {
      string[] arrFldFullName = new string[arrFieldDef.Length];
      FieldDef fieldDef;
      for (int i = 0; i < arrFieldDef.Length; i++)
      {
        fieldDef = arrFieldDef[i];
        // Stores names as "rowset.field", the two-part form GetFieldDefArray splits back on '.'.
        arrFldFullName[i] = fieldDef.RowsetDef.Name + "." + fieldDef.Name;
      }
      InitFilterClause(arrFldFullName, arrFilterOp, arrParamValue, null, eAndOr);
    }
    public SBFilterClause() : this(new string[]{}, new FilterOp[]{}, new string[]{}, FilterAndOr.And)
    {
    }
    /// <summary>
    /// Private so composite clauses come only from CombineFilterClause, which drops null and empty
    /// clauses before calling this.
    /// </summary>
    private SBFilterClause(FilterAndOr eAndOr,
                          params SBFilterClause[] arrFilterClauses)
    {
      if (arrFilterClauses == null)
      {
        throw new ArgumentNullException("arrFilterClauses");
      }
      if (arrFilterClauses.Length < 2)
      {
        throw new ArgumentException("A composite filter clause must contains at least two clauses");
      }
      InitFilterClause(null, null, null, arrFilterClauses, eAndOr);
    }
    private void InitFilterClause(string[] arrFieldName, FilterOp[] arrFilterOp, string[] arrParamValue,
                                  SBFilterClause[] arrFilterClause, FilterAndOr eAndOr)
    {
      // Test de ValeurValide
      if (arrFilterClause == null)
      {
        // A leaf clause needs one operator per field name.
        if (arrFieldName.Length != arrFilterOp.Length)
        {
          throw new ArgumentException("arrFieldName/arrFieldDef and arrFilterOp must have the same length");
        }
        int iCountNullOp = 0;
        int iCountBetween = 0;
        int iNormalValueExpected;
        foreach (FilterOp op in arrFilterOp)
        {
          if ((op == FilterOp.IsNotNull) || (op == FilterOp.IsNull))
          {
            iCountNullOp++;
          }
          if (op == FilterOp.Between)
          {
            iCountBetween++;
          }
        }
        // Value count rule: one value per operator, two for Between, none for IsNull or IsNotNull.
        // Example: Equal, Between, IsNull needs 3 + 1 - 1 = 3 values.
        iNormalValueExpected = arrFilterOp.Length + iCountBetween - iCountNullOp;
        if (iNormalValueExpected != arrParamValue.Length)
        {
          throw new ArgumentException("arrParamValue doesn't match the filter operation array");
        }
        m_arrFieldNameArray = (string[])(arrFieldName.Clone());
        m_arrFilterOpArray = (FilterOp[])(arrFilterOp.Clone());
        m_arrParameterValueArray = arrParamValue;

        m_arrChildFilterClause = null;
      }
      else
      {
        m_arrFieldNameArray = null;
        m_arrFilterOpArray = null;
        m_arrParameterValueArray = null;

        // A composite holds only children; its own field, operator and value arrays stay null,
        // which is what IsComposite tests.
        m_arrChildFilterClause= (SBFilterClause[])(arrFilterClause.Clone());
      }
      m_eAndOr = eAndOr;
    }

    public bool IsComposite
    {
      get { return ChildFilterClause != null;}
    }
    /// <summary>
    /// The number of field name (equal <see cref="FilterOpCount"/> 
    /// because this indicate the first operand for each filter operation)
    /// </summary>
    public int FieldNameCount 
    {
      get
      {
        int iFieldNameCount;
        if (IsComposite)
        {
          iFieldNameCount = 0;
          foreach (SBFilterClause child in ChildFilterClause)
          {
            iFieldNameCount += child.FieldNameCount;
          }
        }
        else
        {
          iFieldNameCount = FieldNameArray.Length;
        }
        return iFieldNameCount;
      }
    }
    /// <summary>
    /// The number of operand (equal <see cref="FieldNameCount"/> because this indicate the first 
    /// filter operation).
    /// </summary>
    public int FilterOpCount
    {
      get
      {
        int iFilterOpCount;
        if (IsComposite)
        {
          iFilterOpCount = 0;
          foreach (SBFilterClause child in ChildFilterClause)
          {
            iFilterOpCount += child.FilterOpCount;
          }
        }
        else
        {
          iFilterOpCount = FilterOpArray.Length;
        }
        return iFilterOpCount;
      }
    }
    /// <summary>
    /// The number of expected parameter value we expect
    /// </summary>
    public int ParameterValueCount
    {
      get
      {
        int iParameterValue;
        if (IsComposite)
        {
          iParameterValue = 0;
          foreach (SBFilterClause child in ChildFilterClause)
          {
            iParameterValue += child.ParameterValueCount;
          }
        }
        else
        {
          iParameterValue = ParameterValueArray.Length;
        }
        return iParameterValue;
      }
    }
    /// <summary>
    /// Can use to pre-reserve the array and just copy all the parameter value into it.
    /// </summary>
    /// <param name="arrStr">The destination array</param>
    /// <param name="iStartPos">The position where to start copying</param>
    /// <returns>The number of parameter values copied</returns>
    public int CopyParamValueTo(string[] arrStr, int iStartPos)
    {
      int iParamValueCopied;
      if (IsComposite)
      {
        iParamValueCopied = 0;
        int iChildParamValueCopied;
        foreach (SBFilterClause child in ChildFilterClause)
        {
          iChildParamValueCopied = child.CopyParamValueTo(arrStr, iStartPos);
          iStartPos += iChildParamValueCopied;
          iParamValueCopied += iChildParamValueCopied;
        }
      }
      else
      {
        iParamValueCopied = ParameterValueArray.Length;
        ParameterValueArray.CopyTo(arrStr, iStartPos);
      }
      return iParamValueCopied;
    }

    /// <summary>
    /// Extract and return a FieldDef array.
    /// </summary>
    /// <param name="bValid">Output arguments set to false if some field name are unknown.</param>
    /// <returns>The FieldDef array</returns>
    public FieldDef[] GetFieldDefArray(Application app, out bool bValid)
    {
      bValid = true;
      FieldDef[] arrFldDef;
      if (IsComposite)
      {
        int iFieldNameCount = FieldNameCount;
        List<FieldDef> lstFldDef = new List<FieldDef>(iFieldNameCount);
        bool bChildValid;
        foreach (SBFilterClause child in ChildFilterClause)
        {
          lstFldDef.AddRange(child.GetFieldDefArray(app, out bChildValid));
          if(!bChildValid)
          {
            bValid = false;
          }
        }
        arrFldDef = lstFldDef.ToArray();
      }
      else
      {
        FieldDef fldDef;
        string[] arrFieldName = FieldNameArray;
        string[] arrRsNameAndFldName;
        arrFldDef = new FieldDef[arrFieldName.Length];
        for (int i = 0; i < arrFieldName.Length; i++)
        {
          arrRsNameAndFldName = arrFieldName[i].Split('.');
          // A name without exactly one '.' yields a null entry and bValid false, yet the entry
          // stays in the array so positions match the operators.
          fldDef = (arrRsNameAndFldName.Length == 2 ? app.FieldDef(arrRsNameAndFldName[0], arrRsNameAndFldName[1]) : null);
          arrFldDef[i] = fldDef;
          if (fldDef == null)
          {
            bValid = false;
          }
        }
      }
      return arrFldDef;
    }
    public bool IsValid(Application app)
    {
      bool bIsValid;
      GetFieldDefArray(app, out bIsValid);
      return bIsValid;
    }
    /// <summary>
    /// Returns null when all inputs are null, the single clause when only one has operators, and a
    /// new composite otherwise. Empty clauses are dropped under And but rejected under Or; if only
    /// empty clauses remain, the last one is returned.
    /// </summary>
    public static SBFilterClause CombineFilterClause(FilterAndOr eAndOr, params SBFilterClause[] arrFilterClauses)
    {
      SBFilterClause ret;
      List<SBFilterClause> lstFilterClause = new List<SBFilterClause>(arrFilterClauses.Length);
      SBFilterClause singleClause = null; ;
      foreach (SBFilterClause clause in arrFilterClauses)
      {
        if (clause != null)
        {
          if (clause.FilterOpCount == 0)
          {
            if (eAndOr == FilterAndOr.Or)
            {
              throw new ArgumentException("OR cannot be used an empty filter clause", "eAndOr");
            }
            else
            {
              singleClause = clause;
            }
          }
          else
          {
            lstFilterClause.Add(clause);
          }
        }
      }
      if (lstFilterClause.Count == 0)
      {
        ret = singleClause;
      }
      else if (lstFilterClause.Count == 1)
      {
        ret = lstFilterClause[0];
      }
      else
      {
        ret = new SBFilterClause(eAndOr, lstFilterClause.ToArray());
      }
      return ret;
    }
    [XmlIgnore]
    public bool IsEmpty 
    { 
      get 
      {
        bool bIsEmpty;
        if (IsComposite)
        {
          bIsEmpty = true;
          foreach (SBFilterClause child in ChildFilterClause)
          {
            // A composite is empty only when every child is; the loop stops at the first non-empty
            // child.
            bIsEmpty = child.IsEmpty;
            if(!bIsEmpty)
            {
              break;
            }
          }
        }
        else
        {
          bIsEmpty = ((FieldNameArray == null || FieldNameArray.Length == 0) &&
                      (FilterOpArray == null || FilterOpArray.Length == 0) &&
                      (ParameterValueArray == null || ParameterValueArray.Length == 0));
        }
        return bIsEmpty;
      }
    }

    /// <summary>
    /// Forces "valueEquals" semantics; by default, referenceEquals semantics are
    /// employed.
    /// </summary>
    /// <param name="obj">The object against which we should test equality.</param>
    /// <returns>Whether the SBFilterClause objects are equal according to valueEquals semantics.</returns>    
    public override bool Equals(object obj)
    {
      SBFilterClause sc = obj as SBFilterClause;
      bool bRes = true;
      int iFieldNameCount = 0, iFilterOpCount = 0, iParamValueCount = 0;
      int iOtherFieldNameCount = 0, iOtherFilterOpCount = 0, iOtherParamValueCount = 0;
      if (sc == null)
      {
        bRes = false;
      }
      else
      {
        if (this.ChildFilterClause != null || sc.ChildFilterClause != null)
        {
          if (this.ChildFilterClause == null || sc.ChildFilterClause == null)
          {
            bRes = false;
          }
          else
          {
            iFieldNameCount = this.ChildFilterClause.Length;
            iOtherFieldNameCount = sc.ChildFilterClause.Length;
            // Composites compare child count, And/Or and each child in order; a composite never
            // equals a leaf.
            if (iOtherFieldNameCount != iFieldNameCount || this.AndOr != sc.AndOr)
            {
              bRes = false;
            }
            else
            {
              for (int i = 0; i < iFieldNameCount && bRes; i++)
              {
                bRes = this.ChildFilterClause[i].Equals(sc.ChildFilterClause[i]);
              }
            }
          }
        }
        else
        {
          if (this.FieldNameArray != null)
          {
            iFieldNameCount = this.FieldNameArray.Length;
          }
          if (this.FilterOpArray != null)
          {
            iFilterOpCount = this.FilterOpArray.Length;
          }
          if (this.ParameterValueArray != null)
          {
            iParamValueCount = this.ParameterValueArray.Length;
          }
          if (sc.FieldNameArray != null)
          {
            iOtherFieldNameCount = sc.FieldNameArray.Length;
          }
          if (sc.FilterOpArray != null)
          {
            iOtherFilterOpCount = sc.FilterOpArray.Length;
          }
          if (sc.ParameterValueArray != null)
          {
            iOtherParamValueCount = sc.ParameterValueArray.Length;
          }

          if (iOtherFieldNameCount != iFieldNameCount ||
              iOtherFilterOpCount != iFilterOpCount ||
              iOtherParamValueCount != iParamValueCount ||
              sc.AndOr != this.AndOr)
          {
            bRes = false;
          }
          else
          {
            // Leaves compare element by element, with null arrays counted as length zero, so null
            // and empty compare equal.
            for (int i = 0; i < iFieldNameCount && bRes; i++)
            {
              if (!(this.FieldNameArray[i].Equals(sc.FieldNameArray[i])))
              {
                bRes = false;
              }
            }
            for (int i = 0; i < iFilterOpCount && bRes; i++)
            {
              if (this.FilterOpArray[i] != sc.FilterOpArray[i])
              {
                bRes = false;
              }
            }
            for (int i = 0; i < iParamValueCount && bRes; i++)
            {
              if (this.ParameterValueArray[i] != sc.ParameterValueArray[i])
              {
                bRes = false;
              }
            }
          }
        }
      }
      return bRes;
    }
    /// <summary>
    /// A hash function for FilterClause.
    /// </summary>
    /// <returns>The hash code.</returns>
    public override int GetHashCode()
    {
      // Based on the number of children, or of fields, and on And/Or, which Equals compares.
      int iCount = (this.ChildFilterClause != null ? this.ChildFilterClause.Length : (this.FieldNameArray != null ? this.FieldNameArray.Length : 0));
      return iCount ^ ((int)this.AndOr << 16);
    }
  }
}
