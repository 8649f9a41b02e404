using System;

namespace DalteRia.Toolkit
{
  /// <summary>
  /// Helpers to search keywords in SQL-like text, optionally skipping
  /// quoted text, parentheses and comments.
  /// </summary>
  public class StringUtility
  {
    [Flags]
    public enum SearchTypeE
    {
      SK_NONE = 0,
      SK_IGNORE_CASE = 0x0001,
      SK_NOT_IN_DOUBLE_QUOTE = 0x0002,
      SK_NOT_IN_SIMPLE_QUOTE = 0x0004,
      SK_NOT_IN_PARENTHESES = 0x0008,
      SK_BLANK_BEFORE = 0x0010,
      SK_BLANK_AFTER = 0x0020,
      SK_NON_ALNUM_AFTER = 0x0040,
      SK_NOT_IN_COMMENT = 0x0080,
      SK_EQUAL_AFTER = 0x0100,
      SK_NON_ALNUM_BEFORE=0x0200,
    }
    public class SearchedKeyword
    {
      public string strKeyword;
      public SearchTypeE eSearchType;
      public SearchedKeyword(string str, SearchTypeE eType)
      {
        strKeyword = str;
        eSearchType = eType;
      }
    }

    /// <summary>
    /// Decide what is a blank symbol (tab, space, etc).
    /// </summary>
    /// <param name="cChr">The character to test</param>
    /// <returns>true if the character is a blank</returns>
    public static bool IsBlank(char cChr)
    {
      return (cChr == ' ' || cChr == '\t' || cChr == '\n' || cChr == '\r');
    }

    /// <summary>
    /// Skip the blank character
    /// </summary>
    /// <param name="str">the source string</param>
    /// <param name="iStartPos">the start position to look</param>
    /// <returns>the position of the first non blank character</returns>
    public static int SkipBlank(string str, int iStartPos)
    {
      int iLenStr = str.Length;
      while (iStartPos < iLenStr && IsBlank(str[iStartPos]))
      {
        iStartPos++;
      }
      return iStartPos;
    }

    /// <summary>
    /// Find a key or extended key word (with special attribute) in a string
    /// </summary>
    /// <param name="str">the source string</param>
    /// <param name="iStartPos">the position where to start the search</param>
    /// <param name="iKeywordPos">the position of the searched keyword in the string (output)</param>
    /// <param name="strKeyword">the keyword to search</param>
    /// <param name="eSearchType">The search attribute</param>
    /// <returns>the position of the next character AFTER the keyword, -1 if the keyword is not found.</returns>
    public static int StrFindKeyword(string str, int iStartPos, out int iKeywordPos, string strKeyword, SearchTypeE eSearchType)
    {
      int iRet = -1;
      int i;
      int iStrLen;
      bool bFirstChar = true;
      bool bInDoubleQuote = false;
      bool bInSimpleQuote = false;
      bool bInComment = false;
      int iParenthesesDepth = 0;
      iKeywordPos = -1;
      int iKeywordLen = strKeyword.Length;
      iStrLen = str.Length;

      if ((eSearchType & SearchTypeE.SK_IGNORE_CASE) != 0)
      {
        strKeyword = strKeyword.ToUpper();
      }

      i = iStartPos;
      // Stops at the first match, or once fewer characters than the keyword length remain.
      while (iRet == -1 && !(i > iStrLen - iKeywordLen))
      {
        bool bFindKeyword = false;
        // Matches are only tested outside quotes, comments and parentheses; each state is tracked
        // only when its flag is set.
        if (!bInDoubleQuote && !bInSimpleQuote && !bInComment && iParenthesesDepth == 0)
        {
          if ((eSearchType & SearchTypeE.SK_IGNORE_CASE) != 0)
          {
            if (str.Substring(i, iKeywordLen).ToUpper() == strKeyword)
            {
              bFindKeyword = true;
            }
          }
          else
          {
            if (str.Substring(i, iKeywordLen) == strKeyword)
            {
              bFindKeyword = true;
            }
          }
          if (bFindKeyword)
          {
            if ((eSearchType & SearchTypeE.SK_BLANK_BEFORE) != 0)
            {
              // With SK_BLANK_BEFORE a match at iStartPos is always rejected, even at the start of
              // the string, because bFirstChar cannot check the preceding character.
              if (bFirstChar)
              {
                bFindKeyword = false;
              }
              else
              {
                if (!IsBlank(str[i - 1]))
                  bFindKeyword = false;
              }
            }
            if ((eSearchType & SearchTypeE.SK_BLANK_AFTER) != 0)
            {
              // A keyword ending the string passes the blank-after and non-alnum-after tests.
              if (i + iKeywordLen < iStrLen)
              {
                if (!IsBlank(str[i + iKeywordLen]))
                  bFindKeyword = false;
              }
            }
            if ((eSearchType & SearchTypeE.SK_NON_ALNUM_AFTER) != 0)
            {
              if (i + iKeywordLen < iStrLen)
              {
                if (Char.IsLetterOrDigit(str[i + iKeywordLen]) || str[i + iKeywordLen] == '_')
                  bFindKeyword = false;
              }
            }
            if ((eSearchType & SearchTypeE.SK_NON_ALNUM_BEFORE) != 0)
            {
              // Non-alnum-before accepts a match at iStartPos without looking at the character
              // before it.
              if (!bFirstChar)
              {
                if (Char.IsLetterOrDigit(str[i-1]) || str[i - 1] == '_')
                  bFindKeyword = false;
              }
            }
          }
        }
        
        if(bFindKeyword)
        {
          iKeywordPos = i;
          iRet = i + iKeywordLen;
        }
        else
        {
          switch (str[i])
          {
          case '\'':
            if ((eSearchType & SearchTypeE.SK_NOT_IN_SIMPLE_QUOTE) != 0)
            {
              // A quote inside the other kind of quote is literal; SQL-style doubled quotes toggle
              // twice and end up unchanged.
              if (!bInDoubleQuote)
              {
                bInSimpleQuote = !bInSimpleQuote;
              }
            }
            break;
          case '"':
            if ((eSearchType & SearchTypeE.SK_NOT_IN_DOUBLE_QUOTE) != 0)
            {
              if (!bInSimpleQuote)
              {
                bInDoubleQuote = !bInDoubleQuote;
              }
            }
            break;
          case '(':
            if ((eSearchType & SearchTypeE.SK_NOT_IN_PARENTHESES) != 0)
            {
              if (!bInDoubleQuote && !bInSimpleQuote)
              {
                iParenthesesDepth++;
              }
            }
            break;
          case ')':
            if ((eSearchType & SearchTypeE.SK_NOT_IN_PARENTHESES) != 0)
            {
              if (!bInDoubleQuote && !bInSimpleQuote)
              {
                // An unmatched ')' is ignored rather than making the depth negative.
                if (iParenthesesDepth != 0)
                { 
                  iParenthesesDepth--;
                }
              }
            }
            break;
          }
          if (i + 4 <= str.Length)
          {
            // begin comment "<!--"
            if (str.Substring(i, 4) == "<!--")
            {
              if ((eSearchType & SearchTypeE.SK_NOT_IN_COMMENT) != 0)
              {
                if (!bInDoubleQuote && !bInSimpleQuote)
                {
                  // "<!--" toggles rather than only opening, so a second "<!--" inside a comment
                  // closes it.
                  bInComment = !bInComment;
                }
              }
            }
          }
          if (i + 3 <= str.Length)
          {
            // end comment "-->"
            if (str.Substring(i, 3) == "-->")
            {
              if ((eSearchType & SearchTypeE.SK_NOT_IN_COMMENT) != 0)
              {
                if (!bInDoubleQuote && !bInSimpleQuote)
                {
                  if (bInComment)
                  {
                    bInComment = !bInComment;
                  }
                }
              }
            }
          }
          i++;
        }
        // Only the first tested position counts as the first character.
        bFirstChar = false;
      }
      return iRet;
    }

    /// <summary>
    /// Like StrFindKeyword (with special attribute) but search among multiple key/extended key words
    /// </summary>
    /// <param name="str">the source string</param>
    /// <param name="iStartPos">the position where to start the search</param>
    /// <param name="iKeywordPos">the position of the searched keyword in the string (output)</param>
    /// <param name="iKeywordFound">the rank of the keyword found</param>
    /// <param name="keywordList">the list of keyword to search</param>
    /// <returns>the position of the next character after the first keyword found, -1 if nothing found</returns>
    public static int StrFindFirstOfMultiKeyword(string str, int iStartPos, out int iKeywordPos, out int iKeywordFound, SearchedKeyword[] keywordList)
    {
      int iRes = -1, iPos, iPosKeyword;
      iKeywordFound = -1;
      iKeywordPos = -1;
      for (int i = 0; i < keywordList.Length; i++)
      {
        iPos = StrFindKeyword(str, iStartPos, out iPosKeyword, keywordList[i].strKeyword, keywordList[i].eSearchType);
        if (iPos != -1)
        {
          // Keeps the keyword ending earliest, not starting earliest; on a tie the first in the
          // list wins.
          if (iRes == -1 || iPos < iRes)
          {
            iRes = iPos;
            iKeywordPos = iPosKeyword;
            iKeywordFound = i;
          }
        }
      }
      return iRes;
    }
  }
}
