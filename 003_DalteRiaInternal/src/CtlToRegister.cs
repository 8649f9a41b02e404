using System;
using System.Runtime.InteropServices;

namespace DalteRia.Internal
{
    /// <summary>
    /// The callbacks of one field helper, handed to the native engine when it creates the field's
    /// controls. The engine keeps only the handle of this object, so it must be disposed to be freed.
    /// </summary>
    unsafe class CtlToRegister : IDisposable
    {
        /// <summary>A notification from one of the field's native controls.</summary>
        public delegate void EVENTHANDLERV(_CtlEventE eCtlEvent, void* pData);
        /// <summary>The engine moves the focus to the field hFld of the form hwnd.</summary>
        public delegate bool SETFOCUSB(void* hwnd, void* hFld);

        public EVENTHANDLERV m_pEventHandlerV;
        public SETFOCUSB m_pSetFocusB;

        DalteRiaFieldHelper m_pHelper;
        GCHandle m_hThis;

        public CtlToRegister(DalteRiaFieldHelper pHelper, void* hFld)
        {
            m_pHelper = pHelper;
            m_hThis = GCHandle.Alloc(this);
        }

        /// <summary>The handle the engine keeps; Module1.DNetGetObjFromHandleP turns it back into this object.</summary>
        public void* Handle
        {
            get { return (void*)GCHandle.ToIntPtr(m_hThis); }
        }

        void IDisposable.Dispose()
        {
            if (m_hThis.IsAllocated)
            {
                m_hThis.Free();
            }
            m_pHelper = null;
        }
    }
}
