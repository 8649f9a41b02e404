namespace DalteRia.Wizard.Generator.Info
{
	/// <summary>
	/// Connection and login settings used to create the application object.
	/// </summary>
	public class InfoDalteRiaInit : InfoBase
	{
		/// <summary>
		/// Name of the repository connection
		/// </summary>
		public string RepConnectionName;

		/// <summary>
		/// Name of the data connection
		/// </summary>
		public string DataConnectionName;

		/// <summary>
		/// System name for the application
		/// </summary>
		public string SystemName;

		/// <summary>
		/// ProgramName
		/// </summary>
		public string ProgramName;

		/// <summary>
		/// Databse Login Username
		/// </summary>
		public string UserName;

		/// <summary>
		/// Database password
		/// </summary>
		public string Password;

		/// <summary>
		/// Language for message resources
		/// </summary>
		public LanguageCode Language;

		/// <summary>
		/// Should we prompt for database username and password at run time
		/// </summary>
		public bool PromptLogin;

		/// <summary>
		/// Use a resource dispenser
		/// </summary>
		public bool UseResourceDispenser;

		/// <summary>
		/// Time to live
		/// </summary>
		public int TimeToLive;

		/// <summary>
		/// Initialize fields to default values
		/// </summary>
		public InfoDalteRiaInit()
		{
			// The fields start empty; InitFromApplication or deserialization fill them.
			this.Language  = LanguageCode.English;
			RepConnectionName = null;
			DataConnectionName = null;
			SystemName = null;
			ProgramName = null;
			UserName = null;
			Password = null;
			PromptLogin = false;
			UseResourceDispenser = false;
			// Default TimeToLive; the value is given without any unit.
			TimeToLive = 300;
		}
		/// <summary>
		/// Copy Constructor
		/// </summary>
		/// <param name="source"></param>
		public InfoDalteRiaInit(InfoDalteRiaInit source) : base(source)
		{
			this.Language = source.Language;
			this.RepConnectionName = source.RepConnectionName;
			this.DataConnectionName = source.DataConnectionName;
			this.SystemName = source.SystemName;
			this.ProgramName = source.ProgramName;
			this.UserName = source.UserName;
			this.Password = source.Password;
			this.PromptLogin = source.PromptLogin;
			this.UseResourceDispenser = source.UseResourceDispenser;
			this.TimeToLive = source.TimeToLive;
		}

        /// <summary>
        /// Initialize properties from the given (already connected) application
        /// </summary>
        /// <param name="app"></param>
		public void InitFromApplication(Application app)
		{
            this.RepConnectionName = (app.RepositoryConnection != null) ? app.RepositoryConnection.Name : string.Empty;
            // An empty string means the data connection is the same as the repository connection,
            // or there is none.
            this.DataConnectionName = (app.DataConnection != null && app.RepositoryConnection != app.DataConnection) ? app.DataConnection.Name : string.Empty;
			this.SystemName = app.SystemName;
			this.ProgramName = app.ProgramName;
			this.UserName = app.UserName;
			// The password is never taken from the application and must be entered again.
			this.Password = "";
			this.Language = app.LanguageCode;
			this.PromptLogin = app.PromptLogin;
		}

        /// <summary>
        /// If we are initializing from the Generator's resx, get that application and initialize 
        /// from it by calling InitFromApplication
        /// </summary>
        /// <returns></returns>
		public Application InitFromResx()
		{
			Application app = null;
			app = Application.GetApplicationForDesign();
			
			if(app != null)
			{
				InitFromApplication(app);
			}
			return app;
		}

        /// <summary>
        /// Use the properties of this info object to allocate an application object on behalf of the browser gui
        /// </summary>
        /// <returns></returns>
		public Application EnsureApplicationIsCreated()
		{
			// The final false argument is passed unchanged to Utility.GetApplication.
			return Utility.GetApplication(SystemName,ProgramName, RepConnectionName, DataConnectionName, this.UserName, this.Password, Language, false);
		}

        /// <summary>
        /// Overridden to create the application upon deserialization
        /// </summary>
		public override void OnDeserialized()
		{
			base.OnDeserialized();
			// Loading these settings creates an application as a side effect, so the connection
			// and login fields must be usable at that point.
			EnsureApplicationIsCreated();
		}

        /// <summary>
        /// clone
        /// </summary>
        /// <returns></returns>
		public override object Clone()
		{
			return new InfoDalteRiaInit(this);
		}
	}
}
