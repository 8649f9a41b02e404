// Stand-in for the DalteRia runtime engine (the product's native-core runtime, not in the repository).
// The engine's enums, one per type, with the members the parts use. Where the parts spell one value
// several ways, the spellings are aliases of that value.
using System;

namespace DalteRia
{
    /// <summary>State of a rowset line. The four first values fit in two bits: generated POCO
    /// serializers mask a state with 3 and add 4 (WebServicesUtil.LineStateSelected) for a selected line.</summary>
    public enum LineState
    {
        sdLineOld = 0, Unchanged = sdLineOld, Available = sdLineOld,
        sdLineNew = 1, Added = sdLineNew,
        sdLineModif = 2, Modified = sdLineModif,
        sdLineToDelete = 3, ToDelete = sdLineToDelete, Deleted = sdLineToDelete, DELETED = sdLineToDelete,
        FIELD_RO = 8,
    }

    /// <summary>Result codes. Engine calls return 0 on success; a database failure returns the
    /// database engine's own error code.</summary>
    public enum ErrorCode
    {
        sdNoErr = 0, None = sdNoErr, SUCCESS = sdNoErr, RC_NO_ERROR = sdNoErr,
        NO_DATA_FOUND = 30,
        TMPL_INVALID_V8_PARAM_NUMBER = 6001,
        InvalidTargetFields = 6002,
    }

    [Flags]
    public enum EventState
    {
        CONTINUE = 0,
        Join = 1,
        Error = 2,
        AddToChild = 4,
        ImmediateStop = 8,
        InvalidValue = 16,
    }

    public enum ObjType { autoTable, Field, Atom, Rowset, RowsetDef, RowsetTree, SqlCommand }

    public enum FieldType
    {
        Char, VarChar, LongVarChar, sdMemo = LongVarChar, BLOB, sdDATE, sdTIME, Integer, Numeric,
        sdBool, sdDomain1, sdDomainMT, sdEntityList, sdEntityListMT,
    }

    public enum SqlOptimization { None = 0, SQL_NO_OPTIMIZE = None, Single, DynamicReadOnly, OptimizeNavigation }

    public enum ErrorLevel { Error, sdErrWarning }

    public enum AtomType { Folder, Text, Error, Query, RepfitString }

    public enum FldState { NotSet, sdFldStateAuto }

    /// <summary>The order is significant: the wizard uses the value as a combo index.</summary>
    public enum LanguageCode { Default, French, English, Spanish, German, Italian }

    public enum RowsetType { RT_BASIC, RT_MASTER, RT_DETAIL }

    [Flags]
    public enum FieldDefOptE { DateStampingAtUpdate = 1, ExcludeWorkField = 2 }

    [Flags]
    public enum FieldOptionsE { ExcludeWorkField = FieldDefOptE.ExcludeWorkField }

    public enum FieldValidationMode { }

    public enum ChoiceType { List }

    public enum LibException { sdInvalidLineId = 1 }

    public enum InitNotificationCode { DalteRiaInitialized, ConnectionChanged, DalteRiaResetting, ConnectionChanging }

    public enum FldMetaDataChangeType
    {
        Color1Changed, Color2Changed, InputMaskChanged, OutputMaskChanged, PromptChanged, StateChanged, ChoiceListChanged,
    }

    /// <summary>Field control types; the wizard's el* names are aliases of the native control names.</summary>
    public enum CtlType
    {
        NOTDEFINED,
        EDIT, elTextBox = EDIT,
        COMBO, elComboBox = COMBO,
        LISTBOX, elListBox = LISTBOX,
        RADIO, elRadioGroup = RADIO,
        CHECK, elCheckBox = CHECK,
        READONLYEDIT,
        MULTILINEEDIT,
        elFloatWithSlider,
        elDatabaseImage,
    }

    /// <summary>The engine's threading mode: the native side accepts the values 0 and 1.</summary>
    public enum ThreadingMode { SingleThreaded = 0, MultiThreaded = 1 }

    public enum DirType { Bin, Tools }
}
