/*
 * Declares the contracts and enums that link the toolkit's rowset trees to a data source. Search
 * methods run through ISBDataAccess, which fills a RowsetTree in one of three ways: from filter
 * clauses, from a macro with parameter values, or from a raw SQL command with name, type and value
 * arrays. Transaction access loads and saves rowset data and must be disposed. UI config adaptors
 * restore state in stages named by LoadingStateE.
 */
using System;

namespace DalteRia.Toolkit
{
    public interface IInternalToEditableAdaptor
    {
        string ConvertIntValueToEditableValue(FieldDef fldDef, string strIntValue);
        string ConvertEditableValueToExtValue(FieldDef fldDef, string strEditableValue);
        int CountMaxEditableCharacter(FieldDef fldDef);
    }

    public interface ISBDataAccess
    {
        int ReadUsingFilter(RowsetTree rsTreeSB, RowsetTreeDef rsTreeDefTrans, SBFilterClause filterClauseGlobal, SBFilterClause filterClauseSearch);
        int ReadUsingMacro(RowsetTree rsTreeSB, RowsetTreeDef rsTreeDefTrans, SBFilterClause filterClauseGlobal, Macro macro, string[] arrParamValue);
        int ReadUsingWhereClause(RowsetTree rsTreeSB, string strSqlCmd, string[] arrParamName, FieldType[] arrParamType, string[] arrParamValue);
    }

    public interface ISBSearchMethod
    {
        string Description { get; }
        int Execute(RowsetTree rsTreeSB, RowsetTreeDef rsTreeDefTrans, SBFilterClause filterClauseGlobal, ISBDataAccess sbDataAccess);
    }
    
    /// <summary>
    /// It derives from IDisposable, so callers should dispose an instance, for example with a using
    /// block, once loading and saving are done.
    /// </summary>
    public interface ITransactionDataAccess : IDisposable
    {
        int LoadTransactionData(RowsetTree rowsetTree, string[] arrKeyValues);
        int SaveTransactionData(RowsetTree rowsetTree, bool bAllLines, out string strDBErrMessage);
    }

    public interface IUIConfigAdaptor
    {
        /// <summary>
        /// The eLoadingStage argument lets one adaptor be called at the Init, Loaded and Rendered
        /// stages for the same object.
        /// </summary>
        void LoadState(UIConfigHolderBase configHolder, System.Xml.XmlNode node, object obj, string strObjName, LoadingStateE eLoadingStage);
        void SaveState(UIConfigHolderBase configHolder, System.Xml.XmlNode node, object obj, string strObjName);
    }

    public enum LoadingStateE
    {
        Init = 0,
        Loaded = 1,
        Rendered = 2,
    }

    public enum FilterOp
    {
        Equal = 0,
        Different = 1,
        Greater = 2,
        GreaterOrEqual = 3,
        Less = 4,
        LessOrEqual = 5,
        Between = 6,
        IsNull = 7,
        IsNotNull = 8,
        Like = 9,
        NotLike = 10,
    }

    public enum FilterAndOr 
    { 
        And = 0, 
        Or = 1 
    }
}
