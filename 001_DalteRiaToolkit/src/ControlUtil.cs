/*
 * Gives a control lazy access to a DalteRia Application and routes initialization and reset
 * notifications back to its parent. Environment questions, such as design mode and the component
 * site, go to an IControlUtilHelper. The helper receives this object in the constructor and is
 * disposed first in Dispose. In design mode, the Application getter fetches a design-time
 * application on each call and may register for InitNotification callbacks; after a failure it
 * stops retrying until a notification clears m_bInError. At run time, the application is obtained
 * once and cached, and Dispose releases it only under reference counting.
 */
using System;

namespace DalteRia.Toolkit
{
    public class ControlUtil : IDisposable
    {
        #region Interfaces
        /// <summary>
        /// With Implicit, the Application getter registers for notifications and Dispose
        /// unregisters; with Explicit, callers use RegisterNotification and UnregisterNotification
        /// themselves.
        /// </summary>
        public enum InitRegistrationMode
        {
            Explicit,
            Implicit
        }
        /// <summary>
        /// ReferenceCounting creates the application through CreateApplication and calls Release on
        /// it in Dispose; Off uses the instance from GetApplication and never releases it.
        /// </summary>
        public enum ApplicationLongevityMode
        {
            Off,
            ReferenceCounting,
        }

        /// <summary>
        /// Hooks through which the hosting environment answers design-time questions;
        /// ControlUtilHelperBase is the default implementation.
        /// </summary>
        public interface IControlUtilHelper : IDisposable
        {
            void InitHelper(ControlUtil ctlUtilParent);
            System.ComponentModel.ISite GetSite();
            bool IsDesignMode();
            bool IsSiteSupported { get; }
            void UpdateControlInDesigner();
            void OnComplexPropertyChanged(Type typeProp);
            void ControlCreated();
        }

        /// <summary>
        /// Implemented by the parent object to be told when the application has been reinitialized
        /// or is being reset.
        /// </summary>
        public interface IRepControl
        {
            void DalteRiaReInit();
            void DalteRiaReset();
        }

        #endregion

        #region Constructor / Destructor
        public ControlUtil(object parent,
                           IControlUtilHelper ctrlHelper,
                           bool bResDispenserOnly,
                           ApplicationLongevityMode eLongevityMode,
                           InitRegistrationMode eRegistrationMode)
        {
            m_parent = parent;
            m_ctrlUtilHelper = ctrlHelper;
            m_app = null;
            m_bResDispenserOnly = bResDispenserOnly;
            m_eLongevityMode = eLongevityMode;
            m_eRegistrationMode = eRegistrationMode;
            m_bInError = false;
            m_cookieRegistration = null;

            // Runs last so the helper sees a fully set-up instance; ctrlHelper must not be null.
            m_ctrlUtilHelper.InitHelper(this);
        }


        public virtual void Dispose()
        {
            // The helper is disposed first and set to null; DalteRiaInitialized and
            // OnComplexPropertyChanged check for null, but Site, IsDesignMode and IsSiteSupported
            // would throw after Dispose.
            if (m_ctrlUtilHelper != null)
            {
                m_ctrlUtilHelper.Dispose();
                m_ctrlUtilHelper = null;
            }

            if (m_app != null)
            {
                if (m_eLongevityMode == ApplicationLongevityMode.ReferenceCounting)
                    m_app.Release();

                m_app = null;
            }

            if (m_eRegistrationMode == InitRegistrationMode.Implicit)
                UnregisterNotification();

            m_parent = null;
        }
        #endregion

        #region Private methods
        private void RegisterNotification(System.ComponentModel.ISite site)
        {
            // The cookie guards against registering twice; it stays set until
            // UnregisterNotification clears it.
            if (m_cookieRegistration == null)
            {
                InitNotificationEventHandler hInitialized = new InitNotificationEventHandler(this.DalteRiaInitialized);
                InitNotificationEventHandler hReseting = new InitNotificationEventHandler(this.DalteRiaResetting);
                m_cookieRegistration = InitNotification.RegisterControl(hInitialized, hReseting, site);
            }
        }

        #endregion

        #region Protected  methods
        public virtual void RegisterNotification()
        {
            // Registers only in design mode, and without a site.
            if (IsDesignMode)
            {
                RegisterNotification(null);
            }
        }

        public virtual void UnregisterNotification()
        {
            if (m_cookieRegistration != null)
            {
                InitNotificationEventHandler hInitialized = new InitNotificationEventHandler(this.DalteRiaInitialized);
                InitNotificationEventHandler hReseting = new InitNotificationEventHandler(this.DalteRiaResetting);
                InitNotification.UnregisterControl(hInitialized, hReseting, m_cookieRegistration);
                // Clearing the cookie allows a later registration.
                m_cookieRegistration = null;
            }
        }

        #endregion

        #region Public methods

        #region Properties
        public System.ComponentModel.ISite Site
        {
            get
            {
                return m_ctrlUtilHelper.GetSite();
            }

        }

        public object Parent
        {
            get
            {
                return m_parent;
            }
        }

        public virtual bool IsDesignMode
        {
            get
            {
                return m_ctrlUtilHelper.IsDesignMode();
            }
        }

        public virtual bool IsSiteSupported
        {
            get
            {
                return m_ctrlUtilHelper.IsSiteSupported;
            }
        }

        public virtual void ControlCreated()
        {
            m_ctrlUtilHelper.ControlCreated();
        }

        #endregion

        #region Threatment Methods

        protected virtual void DalteRiaInitialized(object sender,
                                            InitNotificationEventArgs e)
        {
            switch (e.Code)
            {
                case InitNotificationCode.DalteRiaInitialized:
                case InitNotificationCode.ConnectionChanged:
                    // Every notification code clears the error flag, which lets the Application
                    // getter retry a design-time fetch that failed before.
                    m_bInError = false;
                    
                    if (m_ctrlUtilHelper != null)
                    {
                        // With ControlUtilHelperBase, this calls the parent's DalteRiaReInit.
                        m_ctrlUtilHelper.UpdateControlInDesigner();
                    } break;
                default:
                  m_bInError = false;
                  break;
                
            }
        }

        protected virtual void DalteRiaResetting(object sender,
                                              InitNotificationEventArgs e)
        {
            switch (e.Code)
            {
                case InitNotificationCode.DalteRiaResetting:
                case InitNotificationCode.ConnectionChanging:
                    // The parent is asked to reset only if it implements IRepControl; other codes
                    // just clear the error flag.
                    IRepControl rc = m_parent as IRepControl;
                    if (rc != null)
                        rc.DalteRiaReset();
                    break;
                default:
                    m_bInError = false;
                    break;
                
            }
        }

        protected void OnComplexPropertyChanged(Type typeProp)
        {
            if (m_ctrlUtilHelper != null)
                m_ctrlUtilHelper.OnComplexPropertyChanged(typeProp);
        }

        protected virtual DalteRia.Application CreateApplication(DalteRia.LanguageCode eLang, DalteRia.Application oldApp)
        {
            // Virtual so a subclass can supply the application used in reference-counting mode;
            // the base builds it from resources for the given language.
            DalteRia.Application App = DalteRia.Application.CreateFromRes(eLang, oldApp);
            return App;
        }

        public DalteRia.Application Application
        {
            get
            {
                DalteRia.Application app = null;

                if (m_app != null)
                {
                    // A detached cached application is reported as null but kept in m_app, so the
                    // getter does not fetch a new one.
                    app = m_app.IsDetached ? null : m_app;
                }
                else
                {
                    if (IsDesignMode)
                    {
                        bool bIsDotNet = IsSiteSupported;
                        System.ComponentModel.ISite site = Site;

                        // When sites are supported, registration waits for a site; without site
                        // support, it registers with a null site.
                        if (m_eRegistrationMode == InitRegistrationMode.Implicit &&
                            (!bIsDotNet || site != null))
                            RegisterNotification(site);

                        // A site-supporting host with no site yet returns null without marking an
                        // error, so the next call tries again.
                        if (bIsDotNet && site == null)
                        {
                            return null; // just opened control design
                        }
                        if (!m_bInError)
                        {
                            try
                            {
                                app = bIsDotNet ? DalteRia.Application.GetApplicationForDesign(site) :
                                                  DalteRia.Application.GetApplicationForDesign();
                            }
                            finally
                            {
                                // Set in finally, so both a null result and an exception mark the
                                // error and block retries until a notification clears it; the
                                // design-time application is never stored in m_app.
                                m_bInError = (app == null);
                            }
                        }
                    }
                    else
                    {
                        if (m_eLongevityMode == ApplicationLongevityMode.Off)
                        {
                            app = DalteRia.Application.GetApplication();
                            // A null result leaves m_app empty, so the next read calls
                            // GetApplication again.
                            m_app = app;

                        }
                        else
                        {
                            app = CreateApplication(DalteRia.LanguageCode.English, null);
                            if (app != null)
                            {
                                // A session id of -1 is rejected when only resource-dispenser
                                // sessions are allowed; the application is released before
                                // throwing so the rejected instance holds no reference.
                                if (m_bResDispenserOnly && app.SessionId == -1)
                                {
                                    app.Release();
                                    throw new System.ApplicationException("Rep++ must be started using the Resource Dispenser. Change the connection setting.");
                                }
                            }
                            m_app = app;
                        }
                    }
                }
                return app;
            }
        }
        
        #endregion
        #endregion

        #region Members

        object m_parent;
        DalteRia.Application m_app;
        protected IControlUtilHelper m_ctrlUtilHelper;
        bool m_bResDispenserOnly;
        ApplicationLongevityMode m_eLongevityMode;
        InitRegistrationMode m_eRegistrationMode;
        /// <summary>
        /// True after a failed design-time fetch; blocks further fetches until a notification
        /// resets it.
        /// </summary>
        bool m_bInError;
        /// <summary>
        /// Token returned by InitNotification.RegisterControl; null while not registered.
        /// </summary>
        object m_cookieRegistration;
        #endregion
    }

}
