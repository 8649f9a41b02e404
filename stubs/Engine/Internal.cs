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
    /// <summary>A field control: a Windows Forms control whose native field control a helper hosts.
    /// The helper type (DalteRia.Internal.DalteRiaFieldHelperBase) belongs to 003_DalteRiaInternal,
    /// not built yet: m_helper is typed object until it is.</summary>
    public class DalteRiaField : Control
    {
        internal object m_helper;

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
