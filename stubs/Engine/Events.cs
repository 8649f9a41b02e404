// Stand-in for the DalteRia runtime engine (the product's native-core runtime, not in the repository).
// The events the engine raises, their arguments, the custom-code interfaces, and the design-time
// init notifications.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DalteRia
{
    public class InitNotificationEventArgs : EventArgs
    {
        public InitNotificationEventArgs(InitNotificationCode eCode) { Code = eCode; }
        public InitNotificationCode Code { get; private set; }
    }

    public class RowsetEventArgs : EventArgs
    {
        public RowsetEventArgs(Rowset rowset, int iLine, EventState eState)
        {
            Rowset = rowset;
            LineNb = iLine;
            EventState = eState;
        }
        public Rowset Rowset { get; private set; }
        public int LineNb { get; private set; }
        public EventState EventState { get; set; }
    }

    public class RowsetTreeEventArgs : EventArgs
    {
        public RowsetTreeEventArgs(RowsetTree rowsetTree, EventState eState, int iLine)
        {
            RowsetTree = rowsetTree;
            EventState = eState;
            LineNb = iLine;
        }
        public RowsetTree RowsetTree { get; private set; }
        public EventState EventState { get; set; }
        public int LineNb { get; private set; }
    }

    public class RowsetLineEventArgs : EventArgs
    {
        public RowsetLineEventArgs(Rowset rowset, int iLine)
        {
            Rowset = rowset;
            LineNb = iLine;
        }
        public Rowset Rowset { get; private set; }
        public int LineNb { get; private set; }
    }

    public class RowsetLineDeletedEventArgs : RowsetLineEventArgs
    {
        public RowsetLineDeletedEventArgs(Rowset rowset, int iLine, IntPtr bmk, bool bRemoved) : base(rowset, iLine)
        {
            LineBookmark = bmk;
            Removed = bRemoved;
        }
        public IntPtr LineBookmark { get; private set; }
        /// <summary>True when the line left the rowset, false when it was only marked deleted.</summary>
        public bool Removed { get; private set; }
    }

    public class RowsetLineChangedEventArgs : RowsetLineEventArgs
    {
        public RowsetLineChangedEventArgs(Rowset rowset, int iLine, Field field) : base(rowset, iLine) { Field = field; }
        /// <summary>The field that changed, or null when the whole line changed.</summary>
        public Field Field { get; private set; }
    }

    public class FieldEventArgs : EventArgs
    {
        public FieldEventArgs(Field field) { Field = field; }
        public Field Field { get; private set; }
        public EventState EventState { get; set; }
    }

    public class FieldDefEventArgs : EventArgs
    {
        public FieldDefEventArgs(FieldDef fieldDef) { FieldDef = fieldDef; }
        public FieldDef FieldDef { get; private set; }
        public EventState EventState { get; set; }
    }

    public class DbDelayReadingEventArgs : EventArgs
    {
        public DbDelayReadingEventArgs(Rowset rowset, RowsetTreeDefNode node, bool bOneLevelDelay)
        {
            Rowset = rowset;
            Node = node;
            OneLevelDelay = bOneLevelDelay;
        }
        /// <summary>The father rowset, positioned on the line whose child is read.</summary>
        public Rowset Rowset { get; private set; }
        /// <summary>The node of the child to read.</summary>
        public RowsetTreeDefNode Node { get; private set; }
        public bool OneLevelDelay { get; private set; }
        public EventState EventState { get; set; }
    }

    public class FieldMetaDataEventArgs : EventArgs
    {
        public FieldMetaDataEventArgs(FieldDef fieldDef, FldMetaDataChangeType eChangeType)
        {
            FieldDef = fieldDef;
            ChangeType = eChangeType;
        }
        public FieldDef FieldDef { get; private set; }
        public FldMetaDataChangeType ChangeType { get; private set; }
    }

    public delegate void InitNotificationEventHandler(object sender, InitNotificationEventArgs e);
    public delegate void DbBeforeUpdRowsetTreeEventHandler(object sender, RowsetTreeEventArgs e);
    public delegate void FldBeforeReadChoiceListEventHandler(object sender, FieldDefEventArgs e);
    public delegate void FldBeforeJoinEventHandler(object sender, FieldEventArgs e);
    public delegate void DbBeforeReadingUnreadChildEventHandler(object sender, DbDelayReadingEventArgs e);
    public delegate void LineChangedEventHandler(object sender, RowsetLineChangedEventArgs e);
    public delegate void LineDeletedEventHandler(object sender, RowsetLineDeletedEventArgs e);
    public delegate void LineInsertedEventHandler(object sender, RowsetLineEventArgs e);
    public delegate void LinesResetEventHandler(object sender, RowsetLineEventArgs e);
    /// <summary>Raised while an application starts its program, before its connections open.</summary>
    public delegate void ProgStartingEventHandler(object sender, EventArgs e);

    public interface IRowsetCustomCode
    {
        void CCRowsetValidate(RowsetEventArgs e);
    }

    public interface IRowsetTreeCustomCode
    {
        void CCRowsetTreeValidate(RowsetTreeEventArgs e);
    }

    /// <summary>Design-time controls register here to learn when the engine is initialized or reset.</summary>
    public static class InitNotification
    {
        private class Registration
        {
            public InitNotificationEventHandler Init;
            public InitNotificationEventHandler Reset;
            public ISite Site;
        }

        private static readonly List<Registration> s_listReg = new List<Registration>();

        /// <summary>Returns the cookie that UnregisterControl takes back.</summary>
        public static object RegisterControl(InitNotificationEventHandler hInit, InitNotificationEventHandler hReset, ISite site)
        {
            Registration reg = new Registration { Init = hInit, Reset = hReset, Site = site };
            lock (s_listReg)
                s_listReg.Add(reg);
            return reg;
        }

        public static void UnregisterControl(InitNotificationEventHandler hInit, InitNotificationEventHandler hReset, object cookie)
        {
            lock (s_listReg)
            {
                Registration reg = cookie as Registration;
                if (reg != null && Equals(reg.Init, hInit) && Equals(reg.Reset, hReset))
                    s_listReg.Remove(reg);
            }
        }

        public static void OnDalteRiaInitialized(IServiceProvider sp)
        {
            Notify(sp, InitNotificationCode.DalteRiaInitialized, true);
        }

        public static void OnDalteRiaResetting(IServiceProvider sp)
        {
            Notify(sp, InitNotificationCode.DalteRiaResetting, false);
        }

        /// <summary>A null provider reaches every control; otherwise controls registered without a
        /// site or under that site.</summary>
        private static void Notify(IServiceProvider sp, InitNotificationCode eCode, bool bInit)
        {
            Registration[] arrReg;
            lock (s_listReg)
                arrReg = s_listReg.ToArray();
            InitNotificationEventArgs e = new InitNotificationEventArgs(eCode);
            foreach (Registration reg in arrReg)
            {
                if (sp != null && reg.Site != null && !ReferenceEquals(reg.Site, sp))
                    continue;
                InitNotificationEventHandler h = bInit ? reg.Init : reg.Reset;
                if (h != null)
                    h(sp, e);
            }
        }
    }
}
