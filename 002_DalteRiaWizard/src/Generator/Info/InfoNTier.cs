namespace DalteRia.Wizard.Generator.Info
{
	/// <summary>
	/// Options for the tiers to generate.
	/// </summary>
	public class InfoNTier : InfoBase
	{
		/// <summary>
		/// Two tiers with typed instances in the forms assembly is the default; a protocol settings
		/// object is always created.
		/// </summary>
		public InfoNTier()
		{
			this.NTier = NTierType.TwoTiers;//Choose the default
			this.TwoTierTI = TwoTierOptions.TypedInstancesInSameAssembly;
			this.InfoWebServiceProtocol = new InfoWebServiceProtocol();
		}

		/// <summary>
		/// Options for three tiers
		/// </summary>
		public enum NTierType
		{
			/// <summary>
			/// Generate code only for the User interface Tier.  No Business Objects will be 
			/// generated.  Typed instances objects are (optionally) generated in the
			/// same assembly as the form, which means that NO WEB PROTOCOL is used.
			/// </summary>
			TwoTiers,

			/// <summary>
			/// Generate code for the database, business, and User Interface Tiers.  Business Objects
			/// will be generated, and seperate assemblies for each tier.
			/// </summary>
			ThreeTiers,

			/// <summary>
			/// Generate code for the database, business, and User Interface Tiers. However the business 
			/// logic tier uses the Entity Framework
			/// </summary>
			ThreeTiersEF
			
		}
        
		/// <summary>
		/// Options for two tiers
		/// </summary>
		public enum TwoTierOptions
		{
			/// <summary>
			/// Generate typed instances in the forms assembly
			/// </summary>
			TypedInstancesInSameAssembly,

			/// <summary>
			///  Generate the typed intances in a separate assembly, but for two tiers.
			/// </summary>
			TypedInstancesInSeparateAssembly, 

			/// <summary>
			/// Data is handled via RowsetTreeDefNode.DataSet, no typed instances are used in this run
			/// </summary>
			NoTypedInstances,
		}
        
		/// <summary>
		/// The N tier type
		/// </summary>
		public NTierType NTier;

		/// <summary>
		/// Provide preferences for the contents of
		/// the web protocol (when user chooses to use one)
		/// </summary>
		public InfoWebServiceProtocol InfoWebServiceProtocol;

		/// <summary>
		/// How to generate the typed instances when two tiers are used
		/// </summary>
		public TwoTierOptions TwoTierTI;

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="source"></param>
		protected InfoNTier(InfoNTier source) : base(source)
		{
			this.NTier = source.NTier;
			this.TwoTierTI = source.TwoTierTI;
			// The protocol settings are cloned, so a copy can be edited without changing the
			// source.
			this.InfoWebServiceProtocol = source.InfoWebServiceProtocol==null ? null : (InfoWebServiceProtocol) source.InfoWebServiceProtocol.Clone();
		}

		/// <summary>
		/// Clone method
		/// </summary>
		/// <returns></returns>
		public override object Clone()
		{
			return new InfoNTier(this);
		}
	}
}
