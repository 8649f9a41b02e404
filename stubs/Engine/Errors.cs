// Stand-in for the DalteRia runtime engine (the product's native-core runtime, not in the repository).
// The base of the engine's objects, the application's error list and the engine's exceptions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace DalteRia
{
    /// <summary>Base of the engine's objects. An object is detached once its application is gone or
    /// once it was removed from the engine.</summary>
    public class DalteRiaObject
    {
        internal IntPtr m_pNative;
        internal bool m_bDetached;

        public virtual bool IsDetached { get { return m_bDetached; } }
    }

    public class Error
    {
        private object m_obj;

        internal Error(int iNumber, ErrorLevel eLevel, string strMsg, string strSource, ObjType eObjType, object obj)
        {
            Number = iNumber;
            Level = eLevel;
            Msg = strMsg;
            Source = strSource;
            ObjType = eObjType;
            m_obj = obj;
        }

        public int Number { get; private set; }
        public ErrorLevel Level { get; private set; }
        public string Msg { get; private set; }
        public string Source { get; private set; }
        public ObjType ObjType { get; private set; }

        /// <summary>The engine object the error is about, or null.</summary>
        public object Obj() { return m_obj; }

        public override string ToString() { return Source + ": " + Msg; }
    }

    /// <summary>The application's error list: the engine adds an error each time a call fails.</summary>
    public class Errors : IEnumerable<Error>
    {
        private readonly List<Error> m_list = new List<Error>();

        public int Count { get { return m_list.Count; } }

        public Error this[int i] { get { return m_list[i]; } }

        public void Clear() { m_list.Clear(); }

        public Error Add(int iNumber, ErrorLevel eLevel, string strMsg, string strSource)
        {
            return Add(iNumber, eLevel, strMsg, strSource, ObjType.autoTable, null);
        }

        public Error Add(int iNumber, ErrorLevel eLevel, string strMsg, string strSource, ObjType eObjType, object obj)
        {
            Error err = new Error(iNumber, eLevel, strMsg, strSource, eObjType, obj);
            m_list.Add(err);
            return err;
        }

        public IEnumerator<Error> GetEnumerator() { return m_list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return m_list.GetEnumerator(); }
    }

    /// <summary>An engine failure with its error code.</summary>
    public class OtherErrException : Exception
    {
        public int m_iErrCode;

        public OtherErrException(string strMsg, int iErrCode, int iReserved) : base(strMsg)
        {
            m_iErrCode = iErrCode;
        }
    }

    /// <summary>A bad argument given to an engine call.</summary>
    public class ParamException : Exception
    {
        public LibException m_eExceptionCode;
        public string m_strParamName;
        public int m_iValue;

        public ParamException(string strMsg, int iExceptionCode, int iValue, int iReserved, string strParamName)
            : base(strMsg + " (" + strParamName + " = " + iValue + ")")
        {
            m_eExceptionCode = (LibException)iExceptionCode;
            m_iValue = iValue;
            m_strParamName = strParamName;
        }
    }
}
