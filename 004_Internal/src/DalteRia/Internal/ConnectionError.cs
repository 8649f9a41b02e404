/*
 * Remembers failed connection attempts for a few seconds so that a repeated attempt with the same
 * settings can be recognized. AddConnectionError adds a timestamped record of seven strings to a
 * static list, which is created on first use. IsConnectionInError first removes records older than
 * the time window. It then reports whether any remaining record matches all seven strings,
 * ignoring case. The list is shared by every caller in the AppDomain.
 */
using System;
using System.Collections;

namespace DalteRia.Internal
{
    class ConnectionError
    {
        /// <summary>
        /// Stays null until the first AddConnectionError call. IsConnectionInError treats null as
        /// "no recorded errors" and returns false.
        /// </summary>
        private static ArrayList m_arrConn = null;
        string m_strPrgName, m_strSysName, m_strConnName,
            m_strUserName, m_strPwd, m_strLang, m_strMethod;
        /// <summary>
        /// Creation time of the record. IsConnectionInError compares it with DateTime.Now to decide
        /// whether the record has expired.
        /// </summary>
        DateTime m_dateTime;

        private ConnectionError(string strSysName, string strPrgName, string strConnName,
            string strUserName, string strPwd, string strLang, string strMethod)
        {
            m_strSysName = strSysName;
            m_strPrgName = strPrgName;
            m_strConnName = strConnName;
            m_strUserName = strUserName;
            m_strPwd = strPwd;
            m_strLang = strLang;
            m_strMethod = strMethod;
            // Local time taken at construction; the record's age is measured from this moment.
            m_dateTime = DateTime.Now;
        }

        public static bool IsConnectionInError(string strSysName, string strPrgName, string strConnName,
            string strUserName, string strPwd, string strLang, string strMethod)
        {
            bool bRes = false;

            if (m_arrConn == null)
            {
                bRes = false;
            }
            else
            {
                TimeSpan tSpan;
                ConnectionError ce;
                DateTime dtNow;
                IEnumerator enCur;

                dtNow = DateTime.Now;
                // Expiry pass. An ArrayList enumerator becomes invalid once the list changes, so
                // after each removal the enumerator is fetched again. The loop's next MoveNext
                // then starts over from the first remaining entry.
                enCur = m_arrConn.GetEnumerator();

                if (enCur.MoveNext())
                {
                    do
                    {
                        ce = enCur.Current as ConnectionError;
                        tSpan = dtNow.Subtract(ce.m_dateTime);

                        // The age is truncated to whole seconds. A record 5.9 s old gives 5 and is
                        // kept; at 6.0 s it gives 6 and is removed.
                        if ((int)tSpan.TotalSeconds > 5)
                        {
                            m_arrConn.Remove(ce);
                            enCur = m_arrConn.GetEnumerator();
                        }
                    }
                    while (enCur.MoveNext());
                }

                // Lookup pass over the entries that survived expiry.
                enCur = m_arrConn.GetEnumerator();

                while (enCur.MoveNext())
                {
                    ce = enCur.Current as ConnectionError;

                    // All seven values must be equal, each compared ignoring case, and two nulls
                    // compare as equal. The first full match ends the search.
                    if (String.Compare(strSysName, ce.m_strSysName, true) == 0
                        && String.Compare(strPrgName, ce.m_strPrgName, true) == 0
                        && String.Compare(strConnName, ce.m_strConnName, true) == 0
                        && String.Compare(strUserName, ce.m_strUserName, true) == 0
                        && String.Compare(strPwd, ce.m_strPwd, true) == 0
                        && String.Compare(strLang, ce.m_strLang, true) == 0
                        && String.Compare(strMethod, ce.m_strMethod, true) == 0)
                    {
                        bRes = true;
                        break;
                    }
                }
            }

            return bRes;
        }

        /// <summary>
        /// Duplicates are not checked. Each call appends a new record with its own timestamp, so
        /// the latest one keeps an identical attempt flagged longest.
        /// </summary>
        public static void AddConnectionError(string strSysName, string strPrgName, string strConnName,
            string strUserName, string strPwd, string strLang, string strMethod)
        {
            ConnectionError ce = new ConnectionError(strSysName, strPrgName, strConnName,
                strUserName, strPwd, strLang, strMethod);

            if (m_arrConn == null)
            {
                m_arrConn = new System.Collections.ArrayList();
            }

            m_arrConn.Add(ce);
        }
    }
}
