/*
 * Connects a control utility to a DalteRia Application and passes application events on to the
 * control's parent when that parent implements IControlUtilEventSink. Attached helpers register
 * with one static EventDispatcher. The first helper to register creates it through
 * CreateDispatcher, and it is disposed and cleared when the last helper unregisters. The
 * dispatcher indexes helpers by the FieldDef they are bound to and keeps a separate list of
 * helpers that want events for every field. It forwards events through CallSink only while a
 * helper is attached. PreProcessFieldEvent lets a sink turn a generic UtilEventTypeE and its
 * arguments into a FieldEventTypeE for one specific field.
 */
namespace DalteRia.Toolkit
{
    using System;
    using System.Collections.Generic;
    using DalteRia;
    using Util = DalteRia.Toolkit.Util;

    /// <summary>
    /// Subclasses supply the field selector and the concrete dispatcher. m_bAttached keeps
    /// registration, the selector and sink notification in step.
    /// </summary>
    public abstract class ControlUtilHelperThick : ControlUtilHelperBase
    {
        /// <summary>
        /// True from a successful TryAttachToDalteRia until the next detach or Dispose. It prevents
        /// a second registration, which would make Dictionary.Add throw.
        /// </summary>
        protected bool m_bAttached;
        /// <summary>
        /// When true, the helper registers with a null FieldDef and goes into the all-fields list,
        /// so it receives field events for any field.
        /// </summary>
        protected bool m_bReceiveEventForAllFields;
        /// <summary>
        /// Created on attach from the control's parent and disposed on detach or Dispose, so it is
        /// null whenever the helper is not attached.
        /// </summary>
        protected IFldSelector m_fldSelector;

        protected abstract IFldSelector CreateFieldSelector(object parent);
        /// <summary>
        /// Called only by RegisterEventHandler when no dispatcher exists yet, so the first helper
        /// to register decides the concrete dispatcher type that all helpers share.
        /// </summary>
        protected abstract EventDispatcher CreateDispatcher(Application app);

        public ControlUtilHelperThick(bool bReceiveEventForAllFields)
        {
            this.m_fldSelector = null;
            this.m_bAttached = false;
            this.m_bReceiveEventForAllFields = bReceiveEventForAllFields;
        }

        /// <summary>
        /// The field selector is disposed here as well as in DetachFromDalteRia, because a helper can
        /// be disposed while it is still attached.
        /// </summary>
        public override void Dispose()
        {
            // Unregistering here does not send DetachFromDalteRia to the parent sink, unlike
            // DetachFromDalteRia.
            if (this.m_bAttached)
            {
                this.m_bAttached = false;
                EventDispatcher.UnregisterEventHandler(this);
            }
            if (this.m_fldSelector != null)
            {
                this.m_fldSelector.Dispose();
                this.m_fldSelector = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// Re-registers the helper under the control's current FieldDef, which is needed after the
        /// bound field name changes. Helpers in all-fields mode are left alone because their
        /// registration does not depend on a field.
        /// </summary>
        public void RefreshField()
        {
            if (this.m_ctrlUtil != null)
            {
                if (this.m_bAttached)
                {
                    Application application = this.m_ctrlUtil.Application;
                    // Nothing changes while the helper is detached or when the application itself
                    // is detached.
                    if ((application != null) && !application.IsDetached)
                    {
                        if (!this.m_bReceiveEventForAllFields)
                        {
                            // If this helper was the only one registered, unregistering disposes
                            // the shared dispatcher, and the registration below creates a new one
                            // through CreateDispatcher.
                            EventDispatcher.UnregisterEventHandler(this);
                            FldControlUtil fldControlUtil = this.m_ctrlUtil as FldControlUtil;
                            FieldDef fldDef = (fldControlUtil != null) ? fldControlUtil.FieldDef : null;
                            EventDispatcher.RegisterEventHandler(application, this, fldDef, this.m_bReceiveEventForAllFields);
                        }
                    }
                }
            }
        }

        public bool ReceiveEventForAllFields
        {
            get
            {
                return this.m_bReceiveEventForAllFields;
            }
            set
            {
                this.m_bReceiveEventForAllFields = value;
            }
        }

        /// <summary>
        /// Asks the field selector to select the bound field. It does nothing in design mode, when
        /// the name does not resolve to a FieldDef, or when there is no selector because the helper
        /// is not attached.
        /// </summary>
        public void SetFieldSelect(bool bGotFocus)
        {
            FldControlUtil fldControlUtil = this.m_ctrlUtil as FldControlUtil;
            if (fldControlUtil != null && !fldControlUtil.IsDesignMode)
            {
                FieldDef fldDef = fldControlUtil.FieldDef;
                if (fldDef != null)
                {
                    if (this.m_fldSelector != null)
                        this.m_fldSelector.Select(fldDef, bGotFocus);
                }
            }
        }

        /// <summary>
        /// Registration is refreshed first when the field name changed, so the dispatcher indexes
        /// this helper under the new FieldDef before the parent sink hears of it. The notification
        /// is skipped when no dispatcher exists, and CallSink drops it when this helper is not
        /// attached.
        /// </summary>
        public override void OnComplexPropertyChanged(System.Type typeProp)
        {
            base.OnComplexPropertyChanged(typeProp);
            if (typeProp == typeof(FldFullName))
                this.RefreshField();

            ComplexPropertyChangedEventArg e = new ComplexPropertyChangedEventArg(typeProp);

            EventDispatcher eventDispatcher = EventDispatcher.Dispatcher;
            if (eventDispatcher != null)
                eventDispatcher.CallSink(this, UtilEventTypeE.ComplexPropertyChanged, e);
        }

        /// <summary>
        /// Attaches only once: it needs a control utility with an Application and returns at once
        /// when already attached. The flag is set before registering, so the guard still holds if
        /// code reached from the parent sink calls this method again.
        /// </summary>
        public virtual void TryAttachToDalteRia()
        {
            if (this.m_ctrlUtil != null)
            {
                Application application = this.m_ctrlUtil.Application;
                if ((application != null) && !this.m_bAttached)
                {
                    this.m_bAttached = true;
                    this.m_fldSelector = this.CreateFieldSelector(this.m_ctrlUtil.Parent);
                    FieldDef fldDef;
                    // In all-fields mode a null FieldDef puts the helper in the all-fields list.
                    // Otherwise a null FieldDef (an unresolved name, or a control that is not a
                    // FldControlUtil) registers it in no field list, so it only gets
                    // CallSinkForAllCtls events.
                    if (this.m_bReceiveEventForAllFields)
                    {
                        fldDef = null;
                    }
                    else
                    {
                        FldControlUtil fldControlUtil = this.m_ctrlUtil as FldControlUtil;
                        fldDef = (fldControlUtil != null) ? fldControlUtil.FieldDef : null;
                    }
                    EventDispatcher.RegisterEventHandler(application, this, fldDef, this.m_bReceiveEventForAllFields);
                    // The parent is told last, once the helper is registered and its selector
                    // exists.
                    IControlUtilEventSink controlUtilEventSink = this.m_ctrlUtil.Parent as IControlUtilEventSink;
                    if (controlUtilEventSink != null)
                        controlUtilEventSink.UtilEventSink(UtilEventTypeE.AttachToDalteRia, EventArgs.Empty);
                }
            }
        }


        /// <summary>
        /// Reverses TryAttachToDalteRia: it unregisters, tells the parent sink, then disposes the
        /// selector. Calling it when not attached does nothing.
        /// </summary>
        protected virtual void DetachFromDalteRia()
        {
            if (this.m_bAttached)
            {
                this.m_bAttached = false;
                if (this.m_ctrlUtil != null)
                {
                    EventDispatcher.UnregisterEventHandler(this);
                    IControlUtilEventSink controlUtilEventSink = this.m_ctrlUtil.Parent as IControlUtilEventSink;
                    if (controlUtilEventSink != null)
                        controlUtilEventSink.UtilEventSink(UtilEventTypeE.DetachFromDalteRia, EventArgs.Empty);
                }
                if (this.m_fldSelector != null)
                {
                    this.m_fldSelector.Dispose();
                    this.m_fldSelector = null;
                }
            }
        }

        /// <summary>
        /// Translates a generic event into what it means for fld, returning None when the event
        /// does not concern it. Arguments are cast to the type each event uses, so a mismatched
        /// EventArgs throws InvalidCastException. LineInserted, LineDeleted and LinesReset are not
        /// mapped and give None.
        /// </summary>
        public static FieldEventTypeE PreProcessFieldEvent(Field fld, UtilEventTypeE eType, EventArgs e)
        {
            FieldEventTypeE fieldEventType = FieldEventTypeE.None;
            switch (eType)
            {
                // Attach and detach are reported whatever fld is, even null.
                case UtilEventTypeE.AttachToDalteRia:
                    return FieldEventTypeE.AttachToDalteRia;

                case UtilEventTypeE.DetachFromDalteRia:
                    return FieldEventTypeE.DetachFromDalteRia;

                case UtilEventTypeE.LineSelected:
                {
                    // Selecting any line of the field's rowset changes the value shown for the
                    // field.
                    if (fld != null)
                    {
                        RowsetLineEventArgs lsEvent = (RowsetLineEventArgs)e;
                        if (lsEvent.Rowset == fld.Rowset)
                            fieldEventType = FieldEventTypeE.FldValueChanged;
                    }
                    break;
                }

                case UtilEventTypeE.LineChanged:
                {
                    if (fld != null)
                    {
                        RowsetLineChangedEventArgs lEvent = (RowsetLineChangedEventArgs)e;
                        // A change counts when it names this field, or when it names no field but
                        // touches this field's rowset, which covers changes to the line as a
                        // whole.
                        if ((fld == lEvent.Field) || ((lEvent.Field == null) && (fld.Rowset == lEvent.Rowset)))
                            fieldEventType = FieldEventTypeE.FldValueChanged;
                    }
                    break;
                }
                case UtilEventTypeE.FldMetaDataChanged:
                {
                    // The change type is mapped without checking which field the metadata belongs
                    // to. Change types not listed fall through to None.
                    FieldMetaDataEventArgs fldMetaDataEvent = (FieldMetaDataEventArgs)e;
                    switch (fldMetaDataEvent.ChangeType)
                    {
                        case FldMetaDataChangeType.Color1Changed:
                            return FieldEventTypeE.FldColDesc1Changed;

                        case FldMetaDataChangeType.Color2Changed:
                            return FieldEventTypeE.FldColDesc2Changed;

                        case FldMetaDataChangeType.InputMaskChanged:
                            return FieldEventTypeE.FldInputMaskChanged;

                        case FldMetaDataChangeType.OutputMaskChanged:
                            return FieldEventTypeE.FldOutputMaskChanged;

                        case FldMetaDataChangeType.PromptChanged:
                            return FieldEventTypeE.FldPromptChanged;

                        case FldMetaDataChangeType.StateChanged:
                            return FieldEventTypeE.FldStateChanged;

                        case FldMetaDataChangeType.ChoiceListChanged:
                            return FieldEventTypeE.FldChoiceListChanged;
                    }
                    break;
                }

                case UtilEventTypeE.ComplexPropertyChanged:
                {
                    ComplexPropertyChangedEventArg cpEvent = (ComplexPropertyChangedEventArg)e;
                    // Of complex property changes, only a change of the bound field name concerns
                    // the field.
                    if (cpEvent.PropertyType == typeof(FldFullName))
                        fieldEventType = FieldEventTypeE.FldFullNameChanged;
                    break;
                }
            }

            return fieldEventType;
        }

        /// <summary>
        /// Registry shared by all helpers through a static instance. m_dictFieldDefs holds every
        /// registered helper, including those registered with a null FieldDef outside all-fields
        /// mode. m_dictEventTargets and m_listEventTargetsAllFields hold only the helpers that
        /// field events should reach, and a helper is in at most one of them.
        /// </summary>
        public abstract class EventDispatcher
        {
            private delegate void delProcessEvent(ControlUtilHelperThick eventHandler, FieldDef fldDef, object sender, EventArgs e);

            static ControlUtilHelperThick.EventDispatcher m_eventDispatcher;
            protected Dictionary<ControlUtilHelperThick, FieldDef> m_dictFieldDefs;
            protected Dictionary<FieldDef, List<ControlUtilHelperThick>> m_dictEventTargets;
            protected List<ControlUtilHelperThick> m_listEventTargetsAllFields;
            protected Application m_app;

            protected EventDispatcher(Application app)
            {
                this.m_app = app;
                // These sizes are initial capacities only; the collections grow as needed.
                this.m_dictEventTargets = new Dictionary<FieldDef, List<ControlUtilHelperThick>>(512);
                this.m_dictFieldDefs = new Dictionary<ControlUtilHelperThick, FieldDef>(512);
                this.m_listEventTargetsAllFields = new List<ControlUtilHelperThick>(16);
            }

            protected virtual void Dispose()
            {
                this.m_app = null;
            }

            /// <summary>
            /// Registering the same helper twice throws ArgumentException from Dictionary.Add, so
            /// callers unregister first, as RefreshField does. A null FieldDef with bAllFields
            /// false records the helper only in m_dictFieldDefs.
            /// </summary>
            public static void RegisterEventHandler(Application app, ControlUtilHelperThick eventHandler, FieldDef fldDef, bool bAllFields)
            {
                if (m_eventDispatcher == null)
                    m_eventDispatcher = eventHandler.CreateDispatcher(app);

                m_eventDispatcher.m_dictFieldDefs.Add(eventHandler, fldDef);

                if (fldDef != null)
                {
                    Dictionary<FieldDef, List<ControlUtilHelperThick>> dictEventTargets = m_eventDispatcher.m_dictEventTargets;
                    List<ControlUtilHelperThick> listEventTargets;
                    // Per-field lists are created when the first helper for that FieldDef
                    // registers.
                    if (!dictEventTargets.TryGetValue(fldDef, out listEventTargets))
                    {
                        listEventTargets = new List<ControlUtilHelperThick>(16);
                        dictEventTargets.Add(fldDef, listEventTargets);
                    }
                    listEventTargets.Add(eventHandler);
                }
                else
                {
                    if (bAllFields)
                    {
                        List<ControlUtilHelperThick> listEventTargetsAllFields = m_eventDispatcher.m_listEventTargetsAllFields;
                        listEventTargetsAllFields.Add(eventHandler);
                    }
                }
            }

            /// <summary>
            /// The helper must be registered, because an unknown helper makes the dictionary
            /// indexer throw KeyNotFoundException.
            /// </summary>
            public static void UnregisterEventHandler(ControlUtilHelperThick eventHandler)
            {
                Dictionary<ControlUtilHelperThick, FieldDef> dictFieldDef = m_eventDispatcher.m_dictFieldDefs;
                FieldDef fldDef = dictFieldDef[eventHandler];
                dictFieldDef.Remove(eventHandler);

                if (fldDef != null)
                {
                    Dictionary<FieldDef, List<ControlUtilHelperThick>> dictEventTargets = m_eventDispatcher.m_dictEventTargets;
                    List<ControlUtilHelperThick> listEventTargets = dictEventTargets[fldDef];
                    listEventTargets.Remove(eventHandler);
                    // An emptied per-field list is removed so the dictionary keeps no FieldDef
                    // without listeners.
                    if (listEventTargets.Count == 0)
                        dictEventTargets.Remove(fldDef);
                }
                else
                {
                    // Removing a helper that was never in the all-fields list does nothing.
                    List<ControlUtilHelperThick> listEventTargetsAllFields = m_eventDispatcher.m_listEventTargetsAllFields;
                    listEventTargetsAllFields.Remove(eventHandler);
                }

                // When the last helper leaves, the dispatcher is disposed and cleared, and the
                // next RegisterEventHandler creates a new one.
                if (dictFieldDef.Count == 0)
                {
                    m_eventDispatcher.Dispose();
                    m_eventDispatcher = null;
                }
            }

            /// <summary>
            /// Events reach only attached helpers, and only through the control's parent. A parent
            /// that is not an IControlUtilEventSink receives nothing.
            /// </summary>
            public void CallSink(ControlUtilHelperThick eventHandler, UtilEventTypeE eEventType, EventArgs e)
            {
                if (eventHandler.m_bAttached)
                {
                    IControlUtilEventSink controlUtilEventSink = eventHandler.m_ctrlUtil.Parent as IControlUtilEventSink;
                    if (controlUtilEventSink != null)
                        controlUtilEventSink.UtilEventSink(eEventType, e);
                }
            }

            /// <summary>
            /// With a null fldDef nothing is sent. Otherwise all-fields helpers are called first,
            /// then the helpers bound to fldDef. Each list is copied to an array, so sinks can
            /// register or unregister helpers during the callbacks without breaking the loop.
            /// </summary>
            public void CallSinkForCtlAttachedToAField(UtilEventTypeE eEventType, EventArgs e, FieldDef fldDef)
            {
                if (fldDef != null)
                {
                    {
                        ControlUtilHelperThick[] toArray = m_listEventTargetsAllFields.ToArray();
                        foreach (ControlUtilHelperThick eventTarget in toArray)
                        {
                            this.CallSink(eventTarget, eEventType, e);
                        }
                    }

                    Dictionary<FieldDef, List<ControlUtilHelperThick>> dictEventTargets = m_dictEventTargets;
                    List<ControlUtilHelperThick> listEventTargets;
                    if (dictEventTargets.TryGetValue(fldDef, out listEventTargets))
                    {
                        ControlUtilHelperThick[] toArray = listEventTargets.ToArray();
                        foreach (ControlUtilHelperThick eventTarget in toArray)
                        {
                            // CallSink reads m_ctrlUtil.Parent, so helpers whose control utility
                            // is null are skipped.
                            if (eventTarget.m_ctrlUtil != null)
                                this.CallSink(eventTarget, eEventType, e);
                        }
                    }
                }

            }

            public void CallSinkForAllCtls(UtilEventTypeE eEventType, EventArgs e)
            {
                // The keys are copied before iterating because a sink may register or unregister
                // helpers while handling the event.
                ControlUtilHelperThick[] toArray = new ControlUtilHelperThick[m_dictFieldDefs.Count];
                m_dictFieldDefs.Keys.CopyTo(toArray, 0);
                foreach (ControlUtilHelperThick controlUtilHelper in toArray)
                {
                    this.CallSink(controlUtilHelper, eEventType, e);
                }
            }

            public static EventDispatcher Dispatcher
            {
                get
                {
                    return m_eventDispatcher;
                }
            }

            /// <summary>
            /// Walks the tree definition depth first and raises a StateChanged metadata event for
            /// every primary key field of each node, reaching the controls bound to those fields.
            /// It uses m_eventDispatcher without a null check, relying on the check in the public
            /// overload.
            /// </summary>
            static void InformPKControlOfLineStateChanged(RowsetTreeDefNode node)
            {
                foreach (FieldDef fldDef in node.RowsetDef.FieldDefs)
                {
                    if (fldDef.IsPrimaryKey)
                    {
                        FieldMetaDataEventArgs e = new FieldMetaDataEventArgs(fldDef, FldMetaDataChangeType.StateChanged);
                        m_eventDispatcher.CallSinkForCtlAttachedToAField(UtilEventTypeE.FldMetaDataChanged, e, fldDef);
                    }
                }

                foreach (RowsetTreeDefNode childNode in node.Nodes)
                {
                    InformPKControlOfLineStateChanged(childNode);
                }
            }

            public static void InformPKControlOfLineStateChanged(RowsetTreeDef rsTreeDef)
            {
                // Does nothing when no helper is registered; otherwise the walk starts at the
                // first node of the tree definition.
                if (m_eventDispatcher != null)
                    InformPKControlOfLineStateChanged(rsTreeDef.Nodes[0]);
            }
        }

        /// <summary>
        /// Result of PreProcessFieldEvent; None means the event does not concern the field.
        /// </summary>
        public enum FieldEventTypeE
        {
            None,
            AttachToDalteRia,
            DetachFromDalteRia,
            FldValueChanged,
            FldChoiceListChanged,
            FldStateChanged,
            FldPromptChanged,
            FldColDesc1Changed,
            FldColDesc2Changed,
            FldInputMaskChanged,
            FldOutputMaskChanged,
            FldFullNameChanged
        }

        /// <summary>
        /// Implemented by the control's parent to receive the events that CallSink forwards.
        /// </summary>
        public interface IControlUtilEventSink
        {
            void UtilEventSink(UtilEventTypeE eType, EventArgs e);
        }

        public interface IFldSelector : System.IDisposable
        {
            int Select(FieldDef fldDef, bool bGotFocus);
        }

        /// <summary>
        /// Generic events passed to sinks; PreProcessFieldEvent maps them to their field-level
        /// meaning.
        /// </summary>
        public enum UtilEventTypeE
        {
            AttachToDalteRia,
            DetachFromDalteRia,
            FldMetaDataChanged,
            LineSelected,
            LineChanged,
            LineInserted,
            LineDeleted,
            LinesReset,
            ComplexPropertyChanged
        }
    }
}
