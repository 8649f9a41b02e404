/*
 * Converts between the toolkit's rowset line states and a private flags enum, which is passed
 * around as an opaque object state. Only line-state conversion works. The field-state conversions
 * throw NotSupportedException, the per-POCO getters return fixed defaults, and the setters do
 * nothing. As a result, no state is ever stored on or read from the POCO itself.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using DalteRia;
using DalteRia.Remoting;
using DalteRia.Toolkit;

namespace DalteRia.Toolkit.Remoting.Edmx
{
	public class PocoStateConverterEdmx : IPocoStateConverter
	{
		/// <summary>
		/// The values are flags, so one state can combine several bits, and CnvToRowsetLineState
		/// resolves them by priority.
		/// </summary>
		[System.Flags]
		private enum ObjectState 
		{
			Unchanged   =  1,
			Added       =  2,
			Modified    =  4,
			Deleted     =  8,
		}

		public virtual object CnvFromFldState(FldState eFldState)
		{
			throw new NotSupportedException();
		}

		public object CnvFromRowsetLineState(LineState eLineState, bool bLineSelected)
		{
			ObjectState eObjState;
			switch (eLineState)
			{
				case LineState.Modified:	eObjState = ObjectState.Modified;   break;
				case LineState.ToDelete:	eObjState = ObjectState.Deleted;	break;
				case LineState.Added:		eObjState = ObjectState.Added;		break;
				case LineState.Unchanged:	eObjState = ObjectState.Unchanged;  break;
				// Any LineState not listed here falls back to Unchanged, and bLineSelected is
				// ignored.
				default:					eObjState = ObjectState.Unchanged;	break;
			}
			return eObjState;
		}

		public FldState CnvToFldState(object fldState)
		{
			throw new NotSupportedException();
		}

		public LineState CnvToRowsetLineState(object lineState, out bool bLineSelected)
		{
			LineState eLineState;
			ObjectState eObjState = (ObjectState) lineState;

			bLineSelected = false;

			// Deleted wins over Added, and Added wins over Modified, so a value of 6 (Added |
			// Modified) becomes LineState.Added. Selection is never carried over, so bLineSelected
			// is always false.
			if ((eObjState & ObjectState.Deleted) == ObjectState.Deleted)
				eLineState = LineState.ToDelete;
			else if ((eObjState & ObjectState.Added) == ObjectState.Added)
				eLineState = LineState.Added;
			else if ((eObjState & ObjectState.Modified) == ObjectState.Modified)
				eLineState = LineState.Modified;
			else
				eLineState = LineState.Unchanged;

			return eLineState;
		}

		public FldState GetPocoFldState(object poco, FieldDef fldDef)
		{
			return FldState.NotSet;
		}

        public LineState GetPocoLineState(object poco, out bool bLineSelected)
        {
            bLineSelected = false;
            return LineState.Unchanged;
        }

        public void SetPocoFldState(object poco, FieldDef fldDef, FldState fldState)
        {
        }

        public void SetPocoLineState(object poco, LineState lineState, bool bLineSelected)
        {
        }

        public void SetPocoParentState<T>(object poco, ICollection<T> colChildPocos) where T : class
        {
        }
    }
}
