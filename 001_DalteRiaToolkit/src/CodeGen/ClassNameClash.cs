/*
 * Collects the names a type already uses so that generated code can avoid reusing them. The
 * constructor picks a CodeDom provider for the given language, reads whether that language is case
 * sensitive, then fills NameDictionary from the type's reflected members; the dictionary's
 * comparer depends on that flag, so this order in the constructor matters. IsNameUsed checks a
 * candidate name against the dictionary first and against the provider's identifier rules second,
 * reporting which kind of clash it hit.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Reflection;

namespace DalteRia.Toolkit.CodeGen
{
    public class ClassNameClash
    {
        public enum ClashObjectType 
        { 
            Unknown, BaseField, BaseProperty, BaseMethod, BaseCtor, BaseEvent, 
            RowsetTree, Rowset, Field, InnerType, NestedType, Language, Class, Interface
        };
        public Type Type { get; private set; }
        public CodeDomProvider CodeDomProvider { get; private set; }

        public Dictionary<String, ClashObjectType> NameDictionary { get; private set; }
        public Boolean IsLanguageCaseSensitive { get; private set; }


        public ClassNameClash(Type type, string strLang)
        {
            this.Type = type;
            this.CodeDomProvider = CodeDomProvider.CreateProvider(strLang);
            // Any provider that does not set the CaseInsensitive flag is treated as case
            // sensitive.
            this.IsLanguageCaseSensitive = (this.CodeDomProvider.LanguageOptions & LanguageOptions.CaseInsensitive) == 0;
            this.FillDictWithName();
        }

        private void FillDictWithName()
        {
            MemberInfo[] aMem = this.Type.GetMembers(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            // A null comparer gives the default case-sensitive comparison; for a case-insensitive
            // language, Item and ITEM map to one key.
            this.NameDictionary = new Dictionary<string, ClashObjectType>(aMem.Length, this.IsLanguageCaseSensitive ? null : StringComparer.OrdinalIgnoreCase);
            String name;
            ClashObjectType eType;
            bool isNotPublic;
            foreach (MemberInfo item in aMem)
            {
                isNotPublic = false;
                name = item.Name;
                switch (item.MemberType)
                {
                    case MemberTypes.Event:
                        eType = ClashObjectType.BaseEvent;
                        break;
                    case MemberTypes.Field:
                        isNotPublic = ((FieldInfo)item).IsPrivate;
                        eType = ClashObjectType.BaseField;
                        break;
                    case MemberTypes.Constructor:
                        isNotPublic = ((ConstructorInfo)item).IsPrivate;
                        eType = ClashObjectType.BaseCtor;
                        break;
                    case MemberTypes.Method:
                        isNotPublic = ((MethodInfo)item).IsPrivate;
                        eType = ClashObjectType.BaseMethod;
                        break;
                    case MemberTypes.Property:
                        MethodInfo getter = ((PropertyInfo)item).GetGetMethod(true);
                        MethodInfo setter = ((PropertyInfo)item).GetSetMethod(true);
                        // A property is skipped only when every accessor it has is private; a
                        // public getter with a private setter still counts as used.
                        isNotPublic = (getter == null || getter.IsPrivate) && (setter == null || setter.IsPrivate);
                        eType = ClashObjectType.BaseProperty;
                        break;
                    case MemberTypes.TypeInfo:
                        isNotPublic = ((Type)item).IsNestedPrivate;
                        eType = ClashObjectType.InnerType;
                        break;
                    case MemberTypes.NestedType:
                        isNotPublic = ((Type)item).IsNestedPrivate;
                        eType = ClashObjectType.NestedType;
                        break;
                    default:
                        eType = ClashObjectType.Unknown;
                        break;
                }
                // Only private members are excluded, and the first member seen under a name keeps
                // its kind, so later overloads with that name are ignored.
                if (!isNotPublic && eType != ClashObjectType.Unknown && !this.NameDictionary.ContainsKey(name))
                    this.NameDictionary.Add(name, eType);
            }
            // The type's own name is reserved and tagged BaseCtor, unless a member has already
            // claimed it.
            if (!this.NameDictionary.ContainsKey(this.Type.Name))
                this.NameDictionary.Add(this.Type.Name, ClashObjectType.BaseCtor);
        }

        /// <summary>
        /// When the name is not in the dictionary, TryGetValue sets eClashType to Unknown, which is
        /// what a free name reports; with a C# provider, a keyword such as class is not in the
        /// dictionary but fails IsValidIdentifier, so it reports Language.
        /// </summary>
        public Boolean IsNameUsed(String strName, out ClashObjectType eClashType)
        {
            // first check if its used in the class
            if (this.NameDictionary.TryGetValue(strName, out eClashType))
                return true;

            // check if its valid in the language
            if (!this.CodeDomProvider.IsValidIdentifier(strName))
            {
                eClashType = ClashObjectType.Language;
                return true;
            }

            // its free
            return false;
        }
    }
}
