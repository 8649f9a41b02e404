/*
 * Maps item keys, optionally in "item.attribute" form, to display text. The dictionary is filled
 * from "key=value" lines, given directly or read from Folder atoms of an Application. Lookups that
 * miss fall back to an optional father translator, which applies its own rules and may chain
 * further. Every constructor ends in BuildTranslationDictionary, so m_hash exists after
 * construction; the Load and Merge methods rely on this when they clear or extend it.
 * ExtractTranslationsFromAtom resets both the case flag and the father, so callers that need a
 * father assign or restore it after extracting.
 */
using System;
using System.Collections.Generic;

namespace DalteRia.Toolkit
{
    public class ControlTextTranslatorBase
    {
        /// <summary>
        /// Initialize a new instance of a ControlTextTranslator object.
        /// </summary>
        /// <param name="arrTranslations">Array representing the translations
        /// pairs (ie "abc=def")</param>
        public ControlTextTranslatorBase(string[] arrTranslations, bool bCaseSensitive)
        {
            m_bCaseSensitive = bCaseSensitive;
            BuildTranslationDictionary(arrTranslations, bCaseSensitive);
        }

        /// <summary>
        /// This params overload is case-sensitive.
        /// </summary>
        public ControlTextTranslatorBase(params string[] arrTranslations)
            : this(arrTranslations, true)
        {
        }

        public ControlTextTranslatorBase(Application app, String[] arrAtomName, bool bCaseSensitive)
        {
            string[] arrTranslations = ExtractTranslationsFromAtom(app, arrAtomName, bCaseSensitive);
            BuildTranslationDictionary(arrTranslations, bCaseSensitive);
        }

        public ControlTextTranslatorBase(Application app, params String[] arrAtomName)
            : this(app, arrAtomName, true)
        {
        }

        /// <summary>
        /// The father is assigned after the chained constructor because the extraction inside it
        /// sets m_fatherTranslator to null.
        /// </summary>
        public ControlTextTranslatorBase(Application app, String[] arrAtomName, ControlTextTranslatorBase fatherTranslator)
            : this(app, arrAtomName, true)
        {
            m_fatherTranslator = fatherTranslator;
        }

        private string[] ExtractTranslationsFromAtom(Application app, String[] arrAtomName, bool bCaseSensitive)
        {
            m_bCaseSensitive = bCaseSensitive;
            m_fatherTranslator = null;

            // An empty name list throws, but names whose atom does not exist are skipped, so a
            // list of only missing atoms yields no translations.
            if (arrAtomName.Length == 0)
            {
                throw new ApplicationException("Atom array is empty");
            }

            string sRawTranslate = "";
            foreach (string sAtomName in arrAtomName)
            {
                if (app.IsAtomExist(sAtomName, AtomType.Folder))
                {
                    if (sRawTranslate != String.Empty) 
                    {
                        sRawTranslate += "\r";
                    }

                    // Each atom text is followed by "\r\n", and every atom after the first is
                    // preceded by an extra "\r", so texts of different atoms never run together
                    // once lines are split on "\r".
                    sRawTranslate += app.GetAtomText(sAtomName, AtomType.Folder) + "\r\n";
                }
                else
                {
                    // No atom found - do nothing
                }
            }

            // Remove unwanted \n 
            sRawTranslate = sRawTranslate.Replace("\n", "");

            // Then, build dictionnary
            string[] arrTranslations = sRawTranslate.Split('\r');

            // Example: atom texts "a=1\r\nb=2" and "c=3" become "a=1\rb=2\r\rc=3\r" after the "\n"
            // removal. That splits into "a=1", "b=2", "", "c=3", "". The empty entries contain no
            // '=' and are skipped when the dictionary is built. If no atom exists, the result is
            // one empty string.
            return arrTranslations;
        }

        public static ControlTextTranslatorBase CreateControlTextTranslator(Application app, String[] arrAtomName, ControlTextTranslatorBase fatherTranslator)
        {
            ControlTextTranslatorBase transResult;
            
            if (fatherTranslator == null)
            {
                transResult = new ControlTextTranslatorBase(app, arrAtomName);
            }
            else
            {
                Type fatherType = fatherTranslator.GetType();
                Type[] CtorArgTypes = {
                                        typeof(DalteRia.Application), 
                                        typeof(String[]), 
                                        typeof(ControlTextTranslatorBase)
                                    };
                // Looks for a constructor with this exact signature on the father's runtime type,
                // so a derived father produces a child of the same derived type. Without such a
                // constructor, the child is a plain ControlTextTranslatorBase that still chains to
                // the father.
                System.Reflection.ConstructorInfo ctorInfo = fatherType.GetConstructor(CtorArgTypes);

                transResult = ((ctorInfo == null) ? 
                                new ControlTextTranslatorBase(app, arrAtomName, fatherTranslator) :
                                ctorInfo.Invoke(new object[]{app, arrAtomName, fatherTranslator}) as ControlTextTranslatorBase);

               
            }

            return transResult;
            
        }

        protected static void IntBuildTranslationDictionary(Dictionary<string, string> dictionary, string[] arrTranslations, bool bCaseSensitive)
        {
            if (arrTranslations != null)
            {
                String strLeft;
                String strRight;

                foreach (String sTransPair in arrTranslations)
                {
                    // Lines whose trimmed text starts with "--" are treated as comments.
                    if (!sTransPair.Trim().StartsWith("--"))
                    {
                        // Only the first '=' separates key from value, so "Title=A=B" maps "Title"
                        // to "A=B". Lines without '=' are ignored, and neither side is trimmed.
                        int nToken = sTransPair.IndexOf('=');
                        if (nToken != -1)
                        {
                            strLeft = sTransPair.Substring(0, nToken);
                            strRight = sTransPair.Substring(nToken + 1);

                            if (!bCaseSensitive)
                            {
                                // Only keys are upper-cased and values keep their case;
                                // GetItemText upper-cases the lookup key the same way.
                                strLeft = strLeft.ToUpper();
                            }

                            // A later duplicate key overwrites the earlier value, which is how
                            // merges let newer translations win.
                            if (!dictionary.ContainsKey(strLeft))
                            {
                                dictionary.Add(strLeft, strRight);
                            }
                            else
                            {
                                dictionary[strLeft] = strRight;
                            }
                        }
                    }
                }
            }
        }

        

        /// <summary>
        /// Build the translation dictionary from an array of key=value pairs.
        /// </summary>
        /// <param name="arrTranslations">Array of key=value pairs.</param>
        protected void BuildTranslationDictionary(string[] arrTranslations, bool bCaseSensitive)
        {
            if (m_hash == null)
            {
                // Created once and reused; later loads clear or add to this same instance.
                m_hash = new Dictionary<string, string>(50);
            }

            if (arrTranslations != null)
            {
                IntBuildTranslationDictionary(m_hash, arrTranslations, bCaseSensitive);
            }
        }

        /// <summary>
        /// Retrieve the text using an item name.
        /// </summary>
        /// <param name="strItemName">The item name.</param>
        /// <returns>The text related to the item name.</returns>
        public virtual string GetItemText(string strItemName)
        {
            return GetItemText(strItemName, string.Empty);
        }

        /// <summary>
        /// Retrieve the text using an item name an an attribute name.
        /// </summary>
        /// <param name="strItemName">The item name.</param>
        /// <param name="strAttrName">The attribute name.</param>
        /// <returns>The text related to the item name and the attribute name.</returns>
        public virtual string GetItemText(string strItemName, string strAttrName)
        {
            string sResult;

            // Retrieve the item text
            string sKey = (strAttrName == string.Empty) ? strItemName : strItemName + "." + strAttrName;
            // The key is "item" or "item.attr"; in case-insensitive mode "Form1.Caption" is looked
            // up as "FORM1.CAPTION".
            if (!m_bCaseSensitive)
            {
                sKey = sKey.ToUpper();
            }

            if (m_hash.ContainsKey(sKey))
            {
                sResult = m_hash[sKey];
                // Turns the two-character sequences backslash-r and backslash-n stored in the text
                // into real carriage return and line feed characters, so one translation line can
                // produce multi-line text.
                sResult = sResult.Replace("\\r", "\r").Replace("\\n", "\n");
            }
            else if (m_fatherTranslator != null)
            {
                // We check the item with the father's rules...
                sResult = m_fatherTranslator.GetItemText(strItemName, strAttrName);
            }
            else
            {
                // Null, not an empty string, signals that neither this dictionary nor any father
                // holds the key.
                sResult = null;
            }
            return sResult;
        }

        public virtual void LoadNewDictionary(Application app, String[] arrAtomName, bool bCaseSensitive)
        {
            // Because extraction also sets the father to null, this reload drops any father
            // translator, unlike MergeDictionary.
            m_hash.Clear();

            string[] arrTranslations = ExtractTranslationsFromAtom(app, arrAtomName, bCaseSensitive);
            BuildTranslationDictionary(arrTranslations, bCaseSensitive);
        }

        public virtual void LoadNewDictionary(string[] arrTranslations, bool bCaseSensitive)
        {
            m_bCaseSensitive = bCaseSensitive;
            m_hash.Clear();

            BuildTranslationDictionary(arrTranslations, bCaseSensitive);
        }

        public virtual void MergeDictionary(Application app, String[] arrAtomName, bool bCaseSensitive)
        {
            // The father is saved and restored around extraction because
            // ExtractTranslationsFromAtom clears it.
            ControlTextTranslatorBase fatherTranslator = m_fatherTranslator;
            string[] arrTranslations = ExtractTranslationsFromAtom(app, arrAtomName, bCaseSensitive);
            m_fatherTranslator = fatherTranslator;
            BuildTranslationDictionary(arrTranslations, bCaseSensitive);
        }

        public virtual void MergeDictionary(string[] arrTranslations, bool bCaseSensitive)
        {
            // The new case flag governs all later lookups, including keys added earlier under the
            // previous flag.
            m_bCaseSensitive = bCaseSensitive;
            BuildTranslationDictionary(arrTranslations, bCaseSensitive);
        }

        public static string[] MergeTranslations(string[] arrTranslationsSource, string[] arrTranslations, bool bCaseSensitive)
        {
            string[] arrResult;
            int cnt = 0;

            if (arrTranslationsSource == null)
            {
                // When one side is null, the other array is returned as is, without parsing, so
                // its comment lines and duplicate keys are kept.
                arrResult = arrTranslations;
            }
            else if (arrTranslations == null)
            {
                arrResult = arrTranslationsSource;
            }
            else
            {
                Dictionary<string, string> dict = new Dictionary<string, string>(100);

                IntBuildTranslationDictionary(dict, arrTranslationsSource, bCaseSensitive);
                // Entries from arrTranslations override source entries with the same key; the
                // result has one "key=value" line per key and no comment lines.
                IntBuildTranslationDictionary(dict, arrTranslations, bCaseSensitive);

                arrResult = new string[dict.Count];
                foreach (string strKey in dict.Keys)
                {
                    arrResult[cnt++] = strKey + "=" + dict[strKey];
                }
            }

            return arrResult;
        }

        #region Attributes
        
        /// <summary>
        /// Father translator : used to process special rules
        /// </summary>
        protected ControlTextTranslatorBase m_fatherTranslator;

        /// <summary>
        /// Translation dictionary.
        /// </summary>
        protected Dictionary<string, string> m_hash = null;

        /// <summary>
        /// Translation are case sensitive or not.
        /// </summary>
        protected bool m_bCaseSensitive;

        #endregion
    }
}
