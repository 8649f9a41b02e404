using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DalteRia;

namespace DalteRia.Toolkit
{
	/// <summary>
	/// Sorts the lines of a rowset on the values of one of its fields: numbers by value, other values
	/// as text (their date formats sort as text). The sort is stable.
	/// </summary>
	public class RowsetSorter
	{
		protected Field m_fld;
		protected bool m_bShowDeletedLine;
		protected bool m_bAscending;
		protected bool m_bIgnoreCase;

		protected RowsetSorter(Field fld, bool bShowDeletedLine, bool bAscending, bool bIgnoreCase)
		{
			m_fld = fld;
			m_bShowDeletedLine = bShowDeletedLine;
			m_bAscending = bAscending;
			m_bIgnoreCase = bIgnoreCase;
		}

		public static RowsetSorter CreateRowsetSorter(Field fld, bool bShowDeletedLine, bool bAscending, bool bIgnoreCase)
		{
			if (fld == null)
				throw new ArgumentNullException("fld");
			return new RowsetSorter(fld, bShowDeletedLine, bAscending, bIgnoreCase);
		}

		/// <summary>
		/// The lines of the rowset in sorted order; deleted lines are left out unless shown.
		/// </summary>
		public int[] Sort()
		{
			Rowset rs = m_fld.Rowset;
			List<int> listLines = new List<int>(rs.LineCount);
			for (int i = 0; i < rs.LineCount; i++)
			{
				if (m_bShowDeletedLine || rs.ThisLineState(i) != LineState.Deleted)
					listLines.Add(i);
			}

			FieldType eType = m_fld.FieldDef.Type;
			IComparer<string> comparer;
			if (eType == FieldType.Integer || eType == FieldType.Numeric)
				comparer = Comparer<string>.Create(CompareNumbers);
			else
				comparer = m_bIgnoreCase ? (IComparer<string>)StringComparer.CurrentCultureIgnoreCase : StringComparer.CurrentCulture;

			IEnumerable<int> sorted = m_bAscending
				? listLines.OrderBy(i => m_fld.GetValue(i, false), comparer)
				: listLines.OrderByDescending(i => m_fld.GetValue(i, false), comparer);
			return sorted.ToArray();
		}

		/// <summary>
		/// Empty values come first, then numbers by value; text that is not a number sorts after them.
		/// </summary>
		private static int CompareNumbers(string strA, string strB)
		{
			bool bEmptyA = string.IsNullOrEmpty(strA), bEmptyB = string.IsNullOrEmpty(strB);
			if (bEmptyA || bEmptyB)
				return bEmptyB.CompareTo(bEmptyA);
			decimal decA, decB;
			bool bA = decimal.TryParse(strA, NumberStyles.Number, CultureInfo.InvariantCulture, out decA);
			bool bB = decimal.TryParse(strB, NumberStyles.Number, CultureInfo.InvariantCulture, out decB);
			if (bA && bB)
				return decA.CompareTo(decB);
			return bA == bB ? string.CompareOrdinal(strA, strB) : (bA ? -1 : 1);
		}
	}
}
