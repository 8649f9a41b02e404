/*
 * Adds to ControlUtil a bound atom identity and a cached display text for it. AtomText is computed
 * lazily from the Application and stored in m_strAtomText, where null means "recompute". Changing
 * the AtmFullName, an init notification or a connection change clears that cache. While the
 * application is resetting or the connection is changing, the cache is filled with a placeholder
 * built from the name alone, so reads in that window do not query the application. Name edits
 * reach the cache through the NameChanged subscription made by the constructor and moved by the
 * AtomFullName setter.
 */
using System;

namespace DalteRia.Toolkit
{
    public class AtmControlUtil : ControlUtil
    {
        #region Interfaces
        /// <summary>
        /// Contract for a parent control that exposes both the application and the atom it shows,
        /// on top of the reinit and reset callbacks of IRepControl.
        /// </summary>
        public interface IAtmControl : ControlUtil.IRepControl
        {
            DalteRia.Application Application { get; }
            AtmFullName AtomFullName { get; set; }
        }
        #endregion

        #region Constructor
        public AtmControlUtil(object parent,
                              IControlUtilHelper ctrlHelper,
                              bool bResDispenserOnly,
                              ApplicationLongevityMode eLongevityMode,
                              InitRegistrationMode eRegistrationMode)
            : base(parent, ctrlHelper, bResDispenserOnly, eLongevityMode, eRegistrationMode)
        {
            m_strAtomText = null;
            m_atmFullName = new AtmFullName();
            m_atmFullName.NameChanged += new EventHandler(OnAtomFullNameChanged);
        }
        #endregion

        #region Threatment Methods
        protected override void DalteRiaInitialized(object sender,
                                                 InitNotificationEventArgs e)
        {
            switch (e.Code)
            {
                case InitNotificationCode.DalteRiaInitialized:
                case InitNotificationCode.ConnectionChanged:
                    // Clearing the cache makes the next AtomText read query the newly initialized
                    // application.
                    m_strAtomText = null;
                    break;
            }

            base.DalteRiaInitialized(sender, e);
        }

        protected override void DalteRiaResetting(object sender,
                                               InitNotificationEventArgs e)
        {
            switch (e.Code)
            {
                case InitNotificationCode.DalteRiaResetting:
                case InitNotificationCode.ConnectionChanging:
                    // Example: type Folder with name TITLE gives "<Folder.TITLE>", which stays
                    // until the next init or connection change clears it.
                    m_strAtomText = "<" + AtomFullName.ToString() + ">";
                    break;
            }

            base.DalteRiaResetting(sender, e);
        }

        protected virtual void OnAtomFullNameChanged(object sender, EventArgs e)
        {
            m_strAtomText = null;
            // Tells the helper that a property of type AtmFullName changed; ControlUtilHelperBase
            // ignores this.
            OnComplexPropertyChanged(typeof(AtmFullName));
        }
        #endregion

        #region Properties
        public AtmFullName AtomFullName
        {
            get
            {
                return m_atmFullName;
            }
            set
            {
                // Unsubscribing with a new delegate works because delegates compare equal by
                // target and method; this stops a replaced name object from still clearing this
                // cache.
                if (m_atmFullName != null)
                    m_atmFullName.NameChanged -= new EventHandler(OnAtomFullNameChanged);

                m_atmFullName = value;

                if (m_atmFullName != null)
                    m_atmFullName.NameChanged += new EventHandler(OnAtomFullNameChanged);

                m_strAtomText = null;
                OnComplexPropertyChanged(typeof(AtmFullName));
            }
        }

        public string AtomText
        {
            get
            {
                if (m_strAtomText == null)
                {
                    DalteRia.Application app = Application;

                    // No application or an empty name gives "<" + name + ">", so an empty name
                    // shows "<>"; a missing atom gives a marked form such as "<?Folder.TITLE?>"
                    // built from ToString of the full name.
                    if (app == null || m_atmFullName.AtomName == string.Empty)
                    {
                        m_strAtomText = "<" + m_atmFullName.AtomName + ">";
                    }
                    else if (!app.IsAtomExist(m_atmFullName.AtomName, m_atmFullName.AtomType))
                    {
                        m_strAtomText = "<?" + m_atmFullName + "?>";
                    }
                    else
                    {
                        m_strAtomText = app.GetAtomText(m_atmFullName.AtomName, m_atmFullName.AtomType);
                    }
                }

                return m_strAtomText;
            }
        }
        #endregion

        #region Members
        protected string m_strAtomText;
        protected AtmFullName m_atmFullName;
        #endregion
    }
}
