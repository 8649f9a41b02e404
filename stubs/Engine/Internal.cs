// Stand-in for the DalteRia runtime engine (the product's native-core runtime, not in the repository).
// The members the native bridge of the runtime assembly (003_DalteRiaInternal, 004_Internal) uses:
// the application's native part and thread slot, the wrapper factory, and the field control.
using System;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;

namespace DalteRia.Internal
{
    /// <summary>The native part of an application.</summary>
    public class ApplicationNativeInternal
    {
        /// <summary>The thread slot that holds the thread's application.</summary>
        internal static readonly LocalDataStoreSlot m_appSlot = Thread.AllocateDataSlot();

        public ApplicationNativeInternal() { }
    }

    namespace NativeInterfaceImpl
    {
        public static class Utility
        {
            public static object GetApplicationNativeInternal(Application app) { return app.m_native; }

            public static void SetApplicationNativeInternal(Application app, ApplicationNativeInternal native) { app.m_native = native; }

            /// <summary>A managed object of that engine type wrapping a native object.</summary>
            public static DalteRiaObject CreateWrapperObject(Type type, IntPtr pNative)
            {
                DalteRiaObject obj = (DalteRiaObject)FormatterServices.GetUninitializedObject(type);
                obj.m_pNative = pNative;
                return obj;
            }
        }
    }
}

namespace DalteRia
{
    /// <summary>A field control: a Windows Forms control whose native field control a helper
    /// (DalteRia.Internal.DalteRiaFieldHelper, 003_DalteRiaInternal) hosts.</summary>
    public class DalteRiaField : Control
    {
        internal DalteRia.Internal.DalteRiaFieldHelperBase m_helper;

        public DalteRiaField()
        {
            m_helper = new DalteRia.Internal.DalteRiaFieldHelper(this);
        }

        /// <summary>The rowset and field shown; the control is built again for a new field.</summary>
        public string RowsetName { get { return m_helper.RowsetName; } set { m_helper.RowsetName = value; m_helper.RecreateCtlv(); } }
        public string FieldName { get { return m_helper.FieldName; } set { m_helper.FieldName = value; m_helper.RecreateCtlv(); } }
        public CtlType ControlType { get { return m_helper.ControlType; } set { m_helper.ControlType = value; m_helper.RecreateCtlv(); } }

        public int SelectedIndex { get { return m_helper.SelectedIndex; } set { m_helper.SelectedIndex = value; } }
        public bool DroppedDown { get { return m_helper.DroppedDown; } set { m_helper.DroppedDown = value; } }
        public void SetDropDownWidth(int iWidth) { m_helper.SetDropDownWidth(iWidth); }
        public void Select(int iStart, int iLength) { m_helper.Select(iStart, iLength); }

        protected override void OnCreateControl() { base.OnCreateControl(); m_helper.OnCreateControl(); }
        protected override void OnFontChanged(EventArgs e) { base.OnFontChanged(e); m_helper.OnFontChanged(); }
        protected override void OnBackColorChanged(EventArgs e) { base.OnBackColorChanged(e); m_helper.OnBackColorChanged(); }
        protected override void OnGotFocus(EventArgs e) { base.OnGotFocus(e); m_helper.OnGotFocus1(); }
        protected override void OnLostFocus(EventArgs e) { base.OnLostFocus(e); m_helper.OnLostFocus1(); }
        protected override void OnKeyDown(KeyEventArgs e) { base.OnKeyDown(e); m_helper.OnKeyDown(e); }

        /// <summary>The control goes first: a field with the focus loses it there, through its helper.</summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing && m_helper != null)
            {
                m_helper.Dispose();
                m_helper = null;
            }
        }

        public event EventHandler SelectedIndexChanged;
        public event EventHandler CheckedChanged;

        internal new void OnMouseMove(MouseEventArgs e) { base.OnMouseMove(e); }
        internal new void OnMouseDown(MouseEventArgs e) { base.OnMouseDown(e); }
        internal new void OnMouseUp(MouseEventArgs e) { base.OnMouseUp(e); }
        internal new void OnClick(EventArgs e) { base.OnClick(e); }
        internal new void OnDoubleClick(EventArgs e) { base.OnDoubleClick(e); }
        internal void OnTextChanged() { base.OnTextChanged(EventArgs.Empty); }

        internal void OnSelectedIndexChanged(EventArgs e)
        {
            if (SelectedIndexChanged != null)
                SelectedIndexChanged(this, e);
        }

        internal void OnCheckedChanged(EventArgs e)
        {
            if (CheckedChanged != null)
                CheckedChanged(this, e);
        }
    }
}

// The toolkit's remoting helpers import these namespaces of the engine; no type of theirs is used.
namespace DalteRia.Foundation.V8Metadata { internal static class NamespaceV8Metadata { } }
namespace DalteRia.Foundation.V8Runtime { internal static class NamespaceV8Runtime { } }
namespace DalteRia.Foundation.V8Runtime.Constants { internal static class NamespaceV8RuntimeConstants { } }
