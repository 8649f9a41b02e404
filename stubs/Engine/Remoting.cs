// Stand-in for the DalteRia runtime engine (the product's native-core runtime, not in the repository).
// The engine's remoting contracts: how POCO objects bind to rowset trees (member binders, value and
// state converters, serializers) and the serialization context of a line in a tree.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace DalteRia.Remoting
{
    public interface IPocoMemberBinder
    {
        MemberInfo GetRowsetMember(Type typePoco, RowsetTreeDefNode node);
        MemberInfo GetFieldValueMember(Type typePoco, FieldDef fldDef);
        MemberInfo GetFieldStateMember(Type typePoco, FieldDef fldDef);
        MemberInfo GetLineStateMember(Type typePoco);
    }

    /// <summary>A binder that names the members; the public field or property of that name
    /// (case ignored) is the member, none when the name is null or no member has it.</summary>
    public abstract class PocoMemberBinderBase : IPocoMemberBinder
    {
        protected abstract string GetRowsetMemberName(Type typePoco, RowsetTreeDefNode node);
        protected abstract string GetFieldValueMemberName(Type typePoco, FieldDef fldDef);
        protected abstract string GetFieldStateMemberName(Type typePoco, FieldDef fldDef);
        protected abstract string GetLineStateMemberName(Type typePoco);

        public MemberInfo GetRowsetMember(Type typePoco, RowsetTreeDefNode node) { return FindMember(typePoco, GetRowsetMemberName(typePoco, node)); }
        public MemberInfo GetFieldValueMember(Type typePoco, FieldDef fldDef) { return FindMember(typePoco, GetFieldValueMemberName(typePoco, fldDef)); }
        public MemberInfo GetFieldStateMember(Type typePoco, FieldDef fldDef) { return FindMember(typePoco, GetFieldStateMemberName(typePoco, fldDef)); }
        public MemberInfo GetLineStateMember(Type typePoco) { return FindMember(typePoco, GetLineStateMemberName(typePoco)); }

        private static MemberInfo FindMember(Type typePoco, string strName)
        {
            if (string.IsNullOrEmpty(strName))
                return null;
            BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
            return (MemberInfo)typePoco.GetProperty(strName, flags) ?? typePoco.GetField(strName, flags);
        }
    }

    /// <summary>Members named by prefixes: rowset prefix + node name, field value prefix + field name,
    /// field state prefix + field name, and field state prefix + "LineState" for the line state.</summary>
    public class PocoMemberBinderDefault : PocoMemberBinderBase
    {
        private readonly string m_strRowsetPrefix;
        private readonly string m_strFieldValuePrefix;
        private readonly string m_strFieldStatePrefix;

        public PocoMemberBinderDefault(string strRowsetPrefix, string strFieldValuePrefix, string strFieldStatePrefix)
        {
            m_strRowsetPrefix = strRowsetPrefix ?? string.Empty;
            m_strFieldValuePrefix = strFieldValuePrefix ?? string.Empty;
            m_strFieldStatePrefix = strFieldStatePrefix ?? string.Empty;
        }

        protected override string GetRowsetMemberName(Type typePoco, RowsetTreeDefNode node) { return m_strRowsetPrefix + node.Name; }
        protected override string GetFieldValueMemberName(Type typePoco, FieldDef fldDef) { return m_strFieldValuePrefix + fldDef.Name; }
        protected override string GetFieldStateMemberName(Type typePoco, FieldDef fldDef) { return m_strFieldStatePrefix + fldDef.Name; }
        protected override string GetLineStateMemberName(Type typePoco) { return m_strFieldStatePrefix + "LineState"; }
    }

    public interface IPocoValueConverter
    {
        string CnvToFldValue(FieldDef fldDef, object value);
        object CnvFromFldValue(FieldDef fldDef, string strValue, Type typeValue);
    }

    public interface IPocoStateConverter
    {
        object CnvFromFldState(FldState eFldState);
        object CnvFromRowsetLineState(LineState eLineState, bool bLineSelected);
        FldState CnvToFldState(object fldState);
        LineState CnvToRowsetLineState(object lineState, out bool bLineSelected);
        FldState GetPocoFldState(object poco, FieldDef fldDef);
        LineState GetPocoLineState(object poco, out bool bLineSelected);
        void SetPocoFldState(object poco, FieldDef fldDef, FldState fldState);
        void SetPocoLineState(object poco, LineState lineState, bool bLineSelected);
        void SetPocoParentState<T>(object poco, ICollection<T> colChildPocos) where T : class;
    }

    public interface IPocoSerializer
    {
        int LoadRowsetTreeFromObject<P>(RowsetTree rowsetTree, Rowset rowsetStart, PocoLoadOption opt, P poco,
            IPocoMemberBinder pocoMemberBinder, IPocoValueConverter pocoValueConverter, IPocoStateConverter pocoStateConverter) where P : class;
        int LoadRowsetTreeFromObjects<P>(RowsetTree rowsetTree, Rowset rowsetStart, PocoLoadOption opt, ICollection<P> colPoco,
            IPocoMemberBinder pocoMemberBinder, IPocoValueConverter pocoValueConverter, IPocoStateConverter pocoStateConverter) where P : class;
        void SaveRowsetTreeToObject<P>(RowsetTree rowsetTree, Rowset rowsetStart, PocoSaveOption opt, out P poco,
            IPocoMemberBinder pocoMemberBinder, IPocoValueConverter pocoValueConverter, IPocoStateConverter pocoStateConverter) where P : class;
        void SaveRowsetTreeToObjects<P>(RowsetTree rowsetTree, Rowset rowsetStart, PocoSaveOption opt, ICollection<P> colPoco,
            IPocoMemberBinder pocoMemberBinder, IPocoValueConverter pocoValueConverter, IPocoStateConverter pocoStateConverter) where P : class;
    }

    [Flags]
    public enum PocoLoadOption
    {
        ExternalValue = 1,
        ForceValidation = 2,
        ReplaceLine = 4,
        Append = 8,
        InstantCreateChild = 16,
        LoadWholeCollection = 32,
    }

    [Flags]
    public enum PocoSaveOption
    {
        ExternalValue = 1,
        SaveWholeTree = 2,
        CurrentLineAllAncestor = 4,
    }

    public static class WebServicesUtil
    {
        /// <summary>Added to a line state for a selected line.</summary>
        public const int LineStateSelected = 4;

        [Flags]
        public enum LineTypes
        {
            LineNew = 1,
            LineToDelete = 2,
            LineModif = 4,
            LineUnModif = 8,
            LineAll = LineNew | LineToDelete | LineModif | LineUnModif,
        }

        /// <summary>Where a serialization is aimed: a rowset of a tree and one of its lines (-1: all of
        /// them). The rowsets above it are its ancestors, each passed through on one line.</summary>
        public class SerializationContext
        {
            public enum AncestorSerializationOption { CurrentLineOnly, CurrentLineAllAncestor }

            public class RowsetSerializationInfo
            {
                public bool IsTargetRowset;
                public int LineIndex;
                public int ChildId;
            }

            private readonly Dictionary<Rowset, RowsetSerializationInfo> m_dictInfo = new Dictionary<Rowset, RowsetSerializationInfo>();

            public SerializationContext(Rowset rowset, int iLineIndex)
            {
                m_dictInfo[rowset] = new RowsetSerializationInfo { IsTargetRowset = true, LineIndex = iLineIndex, ChildId = -1 };
                for (Rowset rs = rowset; rs.FatherRowset != null; rs = rs.FatherRowset)
                    m_dictInfo[rs.FatherRowset] = new RowsetSerializationInfo { IsTargetRowset = false, LineIndex = rs.FatherLine, ChildId = rs.Node.ChildId };
            }

            public AncestorSerializationOption SerializationOption { get; set; }

            /// <summary>The rowset's part in the serialization; null for a rowset off the path.</summary>
            public RowsetSerializationInfo FindSerializationInfo(Rowset rowset)
            {
                RowsetSerializationInfo info;
                return m_dictInfo.TryGetValue(rowset, out info) ? info : null;
            }
        }
    }
}
