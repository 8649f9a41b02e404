/*
 * Holds the settings for generating typed instance and POCO classes from an application's rowset
 * trees and rowsets, and keeps them in three places: a model configuration file, the registry and
 * XML. The project constructors fill each setting from the configuration file first, then from the
 * registry, then from a hard-coded default. The FillList overloads build the two name lists,
 * either from every definition in the application or only from those whose generated source file
 * already exists in the project. NormalizeList then adds every rowset reachable from the chosen
 * trees. WriteXml and ReadXml must stay in step, since the reader consumes exactly the attributes
 * and elements the writer emits.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using EnvDTE;
using DalteRia.Wizard.Generator.Helper;
using System.Collections.Generic;



namespace DalteRia.Wizard.Generator.Info
{
	public class InfoTI : InfoBase, IXmlSerializable 
	{
		#region Constantes
		/// <summary>
		/// Registry key under which this class reads and writes its wizard settings. The other
		/// REGKEY constants are value names under it, and most of them also serve as XML attribute
		/// names in ReadXml and WriteXml, so renaming one changes both formats at once.
		/// </summary>
		private const string REGKEY_TYPEDINST           = @"SOFTWARE\Elvirio SQL\Rep++studio\08.00.000\Wizard\Typed Instances";
		private const string REGKEY_ROWSETTREEBASECLASS = "RowsetTreeBaseClass";
		private const string REGKEY_ROWSETBASECLASS     = "RowsetBaseClass";
		private const string REGKEY_ROWSETTREECLASSPREFIX = "RowsetTreeClassPrefix";
		private const string REGKEY_ROWSETCLASSPREFIX = "RowsetClassPrefix";
		private const string REGKEY_ROWSETPROPERTYPREFIX = "RowsetPropertyPrefix";
		private const string REGKEY_FIELDPROPERTYPREFIX = "FieldPropertyPrefix";
		private const string REGKEY_POCOPREFIX				   = "POCOPrefix";
        private const string REGKEY_POCOFIELDPROPERTYPREFIX = "POCOFieldPropertyPrefix";
        private const string REGKEY_POCOFIELDSTATEPROPERTYPREFIX = "POCOFieldStatePropertyPrefix";
		private const string REGKEY_GENPOCO						= "GenPOCO";
		private const string REGKEY_USEDATACONTRACT		= "UseDataContract";
		private const string REGKEY_POCOPROPERTYTYPE	= "POCOPropertyType";
		private const string REGKEY_GENERATIONTIERS		= "GenerationTiers";
		private const string REGKEY_ARCHITECTURETYPE	= "ArchitectureType";
		#endregion

		// informations		
		private string m_strNamespace;           // eventually computed if empty or spaces
		private string m_strSecondTiersNamespace; // eventually computed if empty or spaces

		// informations
		public Project ProjectDTE;
		public bool GenerateTypedInstances;
		public bool GeneratePOCOAdaptors;
		public string RowsetTreeBaseClass;
		public string RowsetBaseClass;
		public string RowsetTreeClassPrefix;
		public string RowsetClassPrefix;
		public string RowsetPropertyPrefix;
		public string FieldPropertyPrefix;
		public string POCOPrefix;
		public string POCOFieldPropertyPrefix;
		public string POCOFieldStatePropertyPrefix;
		/// <summary>
		/// Names of the selected rowset trees, filled by FillList or ReadXml and trimmed by
		/// NormalizeList when a tree has no root node.
		/// </summary>
		public List<string>		RowsetTreeDefList;
		/// <summary>
		/// Names of the selected rowsets. FillList and NormalizeList never add a name starting with
		/// $, but ReadXml adds whatever names the XML holds.
		/// </summary>
		public List<string>		RowsetDefList;
		public bool						UseDataContract;
		public PocoPropertyType	PocoPropertyType;
		public GenerationTiers	GenerationTiers;
		public TIArchitectureType TIArchitectureType;
		public string TIFolderName;

		// constructor
		public InfoTI()
		{
            //For Code generation
            ProjectDTE							= null;
			// This default survives InitFromConfigInfo unless the configuration file gives a
			// value, because GenerateTypedInstances has no registry fallback there.
			GenerateTypedInstances	= true;
			GeneratePOCOAdaptors    = false;

			//For model generation
			TIFolderName = "Models";
		
			// Initialize info to start with empty strings
			m_strNamespace							= string.Empty;
			m_strSecondTiersNamespace		= string.Empty;
			RowsetTreeBaseClass				  = string.Empty;
			RowsetBaseClass						  = string.Empty;
			RowsetTreeClassPrefix			  = string.Empty;
			RowsetClassPrefix					  = string.Empty;
			RowsetPropertyPrefix			  = string.Empty;
			FieldPropertyPrefix				  = string.Empty;
			POCOPrefix								  = string.Empty;
			POCOFieldPropertyPrefix				= string.Empty;
			POCOFieldStatePropertyPrefix	= string.Empty;
			RowsetTreeDefList								= new List<string>();
			RowsetDefList									  = new List<string>();
			UseDataContract									= false;
						
			// the configuration info
			PocoPropertyType	= PocoPropertyType.AllTypeAsString;
			GenerationTiers   = GenerationTiers.FirstTiers;
			TIArchitectureType = TIArchitectureType.Inheritance;
		}

        /// <summary>
        /// Runs the default constructor first so every field has a value, then overwrites the
        /// fields from the configuration file and the registry. A null folder name is passed on
        /// unchanged to Utility.ExtractModelConfigInfo.
        /// </summary>
        public InfoTI(Project prj, string strFolderName) : this()
		{
			ProjectDTE = prj;

			// read the persisted configuration information
			InitFromConfigInfo(prj, strFolderName);
		}

		public InfoTI(Project prj) : this(prj, null)
		{
		}

		#region Clone
		/// <summary>
		/// Copy constructor behind Clone. The two name lists are copied into new lists, so edits to
		/// the clone's selections leave the source untouched, while ProjectDTE still refers to the
		/// same project object.
		/// </summary>
		protected InfoTI(InfoTI source) : base(source)
		{
			// for the generation
			ProjectDTE             = source.ProjectDTE;
			TIFolderName           = source.TIFolderName;
			GenerateTypedInstances = source.GenerateTypedInstances;
			GeneratePOCOAdaptors   = source.GeneratePOCOAdaptors;

			// the info
			m_strNamespace				= source.m_strNamespace;
			m_strSecondTiersNamespace = source.m_strSecondTiersNamespace;
			RowsetTreeBaseClass				  = source.RowsetTreeBaseClass;
			RowsetBaseClass						  = source.RowsetBaseClass;
			RowsetTreeClassPrefix			  = source.RowsetTreeClassPrefix;
			RowsetClassPrefix					  = source.RowsetClassPrefix;
			RowsetPropertyPrefix			  = source.RowsetPropertyPrefix;
			FieldPropertyPrefix				  = source.FieldPropertyPrefix;
			POCOPrefix								  = source.POCOPrefix;
			POCOFieldPropertyPrefix				= source.POCOFieldPropertyPrefix;
			POCOFieldStatePropertyPrefix	= source.POCOFieldStatePropertyPrefix;
			RowsetTreeDefList								= new List<string>(source.RowsetTreeDefList);
			RowsetDefList									  = new List<string>(source.RowsetDefList);
			UseDataContract									= source.UseDataContract;

			// the configuration info
			PocoPropertyType = source.PocoPropertyType;
			GenerationTiers  = source.GenerationTiers;
			TIArchitectureType = source.TIArchitectureType;
		}

		public override object Clone()
		{
			return new InfoTI(this);
		}
		#endregion

		#region Namespaces
		/// <summary>computed if empty or spaces and eventually persisted
		/// </summary>
        public virtual string Namespace
        {
            get
            {
                // Returns the stored namespace when it is non-empty. Otherwise, with a project
                // attached, the project's RootNamespace property is read on every call, so a
                // change to the project namespace shows up without resetting this value. With no
                // project, the stored empty string, or null after ReadXml, is returned.
                return (string.IsNullOrEmpty(m_strNamespace) && (ProjectDTE != null) ? ProjectDTE.Properties.Item("RootNamespace").Value.ToString() : m_strNamespace);
            }

            set
            {
                m_strNamespace = value;
            }
        }

		/// <summary>computed if empty or spaces
		/// </summary>
        public virtual string SecondTiersNamespace
        {
            get
            {
                // Same fallback as Namespace: an unset second-tier namespace resolves to the
                // project's root namespace, not to the value of Namespace.
                return (string.IsNullOrEmpty(m_strSecondTiersNamespace) && (ProjectDTE != null) ? ProjectDTE.Properties.Item("RootNamespace").Value.ToString() : m_strSecondTiersNamespace);
            }

            set
            {
                m_strSecondTiersNamespace = value;
            }
        }
		#endregion

		#region Helping Routines
		/// <summary>
		/// Fills the fields from sources in a fixed order. The out parameters write prefixes and
		/// base classes straight into the fields from the model configuration. Each string still
		/// null or empty is then read from the registry, and after that given a hard-coded default.
		/// For example, with no RowsetClassPrefix in either place the prefix becomes RC.
		/// </summary>
		private void InitFromConfigInfo(Project proj, string strTIFolderName)
		{
			// Extract information from Model.config
			string strNamespace, strSecondTiersNamespace, strIgnored;
			bool? bGenerateTypedInstances, bGeneratePOCOAdaptors, bUseDataContract;
			PocoPropertyType? pocoPropertyType;
			GenerationTiers? generationTiers;
			TIArchitectureType? architectureType;
			// The value returned in strIgnored is discarded; every other out value is either
			// stored directly or checked below.
			Utility.ExtractModelConfigInfo(proj, strTIFolderName, out RowsetTreeClassPrefix, out RowsetClassPrefix, out RowsetPropertyPrefix, out FieldPropertyPrefix, out strNamespace, out strSecondTiersNamespace,
				                             out strIgnored, out RowsetTreeBaseClass, out RowsetBaseClass, out POCOPrefix, out POCOFieldPropertyPrefix, out POCOFieldStatePropertyPrefix, 
                                             out bGenerateTypedInstances, out bGeneratePOCOAdaptors, out bUseDataContract, out pocoPropertyType, out generationTiers, out architectureType);

			// Load the base classes information from the registry if not found in configuration file
			if (string.IsNullOrEmpty(RowsetTreeBaseClass))
			{
				RowsetTreeBaseClass = Utility.GetRegistryKeyValue(REGKEY_TYPEDINST, REGKEY_ROWSETTREEBASECLASS);
				if (string.IsNullOrEmpty(RowsetTreeBaseClass))
					RowsetTreeBaseClass = "DalteRia.TypedRowsetTreeBase";
			}

			if (string.IsNullOrEmpty(RowsetBaseClass))
			{
				RowsetBaseClass = Utility.GetRegistryKeyValue(REGKEY_TYPEDINST, REGKEY_ROWSETBASECLASS);
				if (string.IsNullOrEmpty(RowsetBaseClass))
					RowsetBaseClass = "DalteRia.TypedRowsetBase";
			}

			if (string.IsNullOrEmpty(RowsetTreeClassPrefix))
			{
				RowsetTreeClassPrefix = Utility.GetRegistryKeyValue(REGKEY_TYPEDINST, REGKEY_ROWSETTREECLASSPREFIX);
				if (string.IsNullOrEmpty(RowsetTreeClassPrefix))
					RowsetTreeClassPrefix = "RTC";
			}

			if (string.IsNullOrEmpty(RowsetClassPrefix))
			{
				RowsetClassPrefix = Utility.GetRegistryKeyValue(REGKEY_TYPEDINST, REGKEY_ROWSETCLASSPREFIX);
				if (string.IsNullOrEmpty(RowsetClassPrefix))
					RowsetClassPrefix = "RC";
			}

			if (string.IsNullOrEmpty(RowsetPropertyPrefix))
			{
				RowsetPropertyPrefix = Utility.GetRegistryKeyValue(REGKEY_TYPEDINST, REGKEY_ROWSETPROPERTYPREFIX);
				if (string.IsNullOrEmpty(RowsetPropertyPrefix))
					RowsetPropertyPrefix = "rs";
			}

			if (string.IsNullOrEmpty(FieldPropertyPrefix))
			{
				FieldPropertyPrefix = Utility.GetRegistryKeyValue(REGKEY_TYPEDINST, REGKEY_FIELDPROPERTYPREFIX);
				if (string.IsNullOrEmpty(FieldPropertyPrefix))
					FieldPropertyPrefix = "fld";
			}

			if (string.IsNullOrEmpty(POCOPrefix))
			{
				POCOPrefix = Utility.GetRegistryKeyValue(REGKEY_TYPEDINST, REGKEY_POCOPREFIX);
				if (string.IsNullOrEmpty(POCOPrefix))
					POCOPrefix = "POCO";
			}

			if (string.IsNullOrEmpty(POCOFieldPropertyPrefix))
			{
				POCOFieldPropertyPrefix = Utility.GetRegistryKeyValue(REGKEY_TYPEDINST, REGKEY_POCOFIELDPROPERTYPREFIX);
				if (string.IsNullOrEmpty(POCOFieldPropertyPrefix))
					POCOFieldPropertyPrefix = "";
			}

			if (string.IsNullOrEmpty(POCOFieldStatePropertyPrefix))
			{
				POCOFieldStatePropertyPrefix = Utility.GetRegistryKeyValue(REGKEY_TYPEDINST, REGKEY_POCOFIELDSTATEPROPERTYPREFIX);
				if (string.IsNullOrEmpty(POCOFieldStatePropertyPrefix))
					POCOFieldStatePropertyPrefix = "sta";
			}

			// init some info from configuration
			if (bGenerateTypedInstances.HasValue)
				GenerateTypedInstances = bGenerateTypedInstances.Value;

			// Only the text true, in any letter case, turns the option on; a missing registry
			// value or any other text gives false. SaveToRegistry writes the value lowercased, so
			// it reads back the same way.
			if (! bGeneratePOCOAdaptors.HasValue)
			{
				string strValue         = Utility.GetRegistryKeyValue(REGKEY_TYPEDINST, REGKEY_GENPOCO);
				bGeneratePOCOAdaptors = (strValue != null && strValue.ToLower() == "true");
			}
			GeneratePOCOAdaptors = bGeneratePOCOAdaptors.Value;

			if (! bUseDataContract.HasValue)
			{
				string strValue  = Utility.GetRegistryKeyValue(REGKEY_TYPEDINST, REGKEY_USEDATACONTRACT);
				bUseDataContract  = (strValue != null && strValue.ToLower() == "true");
			}
			UseDataContract = bUseDataContract.Value;

			// overwrite the default namespace if the configuration has one
			if (! string.IsNullOrEmpty(strNamespace))
				Namespace = strNamespace;

			if (! string.IsNullOrEmpty(strSecondTiersNamespace))
				SecondTiersNamespace = strSecondTiersNamespace;

			// Load info from the registry if not found in configuration file
			if (! pocoPropertyType.HasValue)
			{
				// A numeric registry value is cast to the enum without checking that it names a
				// defined member, so 7 becomes enum value 7. A missing or non-numeric value gives
				// SpecificType, not the AllTypeAsString set by the default constructor.
				string strValue = Utility.GetRegistryKeyValue(REGKEY_TYPEDINST, REGKEY_POCOPROPERTYTYPE);
				int nValue;
				if (string.IsNullOrEmpty(strValue))
					pocoPropertyType = PocoPropertyType.SpecificType;
				else if (int.TryParse(strValue, out nValue))
					pocoPropertyType = (PocoPropertyType) nValue;
				else 
					pocoPropertyType = PocoPropertyType.SpecificType;
			}
			PocoPropertyType = pocoPropertyType.Value;

			// Same three-way fallback as for PocoPropertyType, defaulting to FirstTiers, which
			// matches the constructor default.
			if (! generationTiers.HasValue)
			{
				string strValue = Utility.GetRegistryKeyValue(REGKEY_TYPEDINST, REGKEY_GENERATIONTIERS);
				int nValue;
				if (string.IsNullOrEmpty(strValue))
					generationTiers = GenerationTiers.FirstTiers;
				else if (int.TryParse(strValue, out nValue))
					generationTiers = (GenerationTiers) nValue;
				else 
					generationTiers = GenerationTiers.FirstTiers;
			}
			GenerationTiers = generationTiers.Value;

			// Same fallback again, defaulting to Inheritance, which also matches the constructor
			// default.
			if (! architectureType.HasValue)
			{
				string strValue = Utility.GetRegistryKeyValue(REGKEY_TYPEDINST, REGKEY_ARCHITECTURETYPE);
				int nValue;
				if (string.IsNullOrEmpty(strValue))
					architectureType = TIArchitectureType.Inheritance;
				else if (int.TryParse(strValue, out nValue))
					architectureType = (TIArchitectureType) nValue;
				else 
					architectureType = TIArchitectureType.Inheritance;
			}
			TIArchitectureType = architectureType.Value;
        }

		/// <summary>
		/// Walks a rowset tree depth first from the given node, adding each node's rowset name
		/// unless it is already listed or starts with $. A rowset reached through two nodes or two
		/// trees is therefore listed once, and a $ rowset is skipped while its children are still
		/// visited.
		/// </summary>
		private void NormalizeList(RowsetTreeDefNode node, List<string> listRowsetDef)
		{
			RowsetDef rowsetDef = node.RowsetDef;
			if (! listRowsetDef.Contains(rowsetDef.Name) && ! rowsetDef.Name.StartsWith("$"))
				listRowsetDef.Add(rowsetDef.Name);

			foreach (RowsetTreeDefNode nodeChild in node.Nodes)
				NormalizeList(nodeChild, listRowsetDef);
		}
		#endregion

		#region public methods
		/// <summary>
		/// Selects everything. Both lists are cleared, then every rowset tree name and every rowset
		/// name not starting with $ is added. Unlike the project-based overload, it does not call
		/// NormalizeList.
		/// </summary>
		public void FillList(Application app)
		{
			List<string> listRowsetTreeDef = RowsetTreeDefList;
			List<string> listRowsetDef     = RowsetDefList;
			listRowsetTreeDef.Clear();
			listRowsetDef.Clear();

			foreach (RowsetTreeDef rowsetTreeDef in app.RowsetTreeDefs)
			{
				listRowsetTreeDef.Add(rowsetTreeDef.Name);
			}

			// first add all the available rowsetdef in the list in case
			// they would not be part of any rowsettreedef so we would not see them in the
			// complete list
			foreach (RowsetDef rowsetDef in app.RowsetDefs)
			{
				if (! rowsetDef.Name.StartsWith("$")) // remove private rowsets
					listRowsetDef.Add(rowsetDef.Name);
			}
		}

		/// <summary>
		/// Expands the rowset list from the selected trees and drops trees with no root node. Each
		/// tree is looked up in app.RowsetTreeDefs by its name, so every listed name must exist in
		/// the application. Only Nodes[0] is walked, so a tree contributes the rowsets under its
		/// first root node.
		/// </summary>
		public void NormalizeList(Application app)
		{
			List<string> listRowsetTreeDef = RowsetTreeDefList;
			List<string> listRowsetDef     = RowsetDefList;

			// Removals are collected here and applied after the loop, because removing from
			// listRowsetTreeDef while the foreach enumerates it would make the enumeration throw.
			List<RowsetTreeDef> listRowsetTreeDefToRemove = new List<RowsetTreeDef>();
			foreach (string strName in listRowsetTreeDef)
			{
				RowsetTreeDef rowsetTreeDef = app.RowsetTreeDefs[strName];
				if (rowsetTreeDef.Nodes.Count > 0)
					NormalizeList(rowsetTreeDef.Nodes[0], listRowsetDef);
				else // this node is not a tree as it has no root
				{
					Logger.LogMessage("The RowsetTree " + rowsetTreeDef.Name + " doesn't have a root!. Removed.");
					listRowsetTreeDefToRemove.Add(rowsetTreeDef);
				}
			}

			foreach (RowsetTreeDef rowsetTreeDef in listRowsetTreeDefToRemove)
			{
				listRowsetTreeDef.Remove(rowsetTreeDef.Name);
			}
		}

		/// <summary>
		/// Selects only the definitions already generated in the project. A definition is listed
		/// when a file named class prefix plus purified alternate name plus extension is among the
		/// items of the Models folder, or of TypedInstances when Models is not found. With prefix
		/// RC, extension cs and a purified name of Customer, the file looked for is RCCustomer.cs.
		/// When neither folder exists, both lists end up empty.
		/// </summary>
		public void FillList(Application app, Project proj)
		{
			string strExt = Utility.GetLanguageExtension(HelperDTE.GetLanguageFromProject(proj));

			// Retrieve all items for rowsettrees, rowsets and pocos definition previously generated
            EnvDTE.ProjectItem objItem = HelperDTE.FindProjectItem(proj, "Models");

            if (objItem == null)
            {
                objItem = HelperDTE.FindProjectItem(proj, "TypedInstances");
            }
			List<string> listRowsetTreeDef = RowsetTreeDefList;
			List<string> listRowsetDef     = RowsetDefList;
			listRowsetTreeDef.Clear();
			listRowsetDef.Clear();
			if (objItem != null)
			{
                List<string> listSource = new List<string>(HelperDTE.GetItemList(objItem));
				foreach (RowsetTreeDef rowsetTreeDef in app.RowsetTreeDefs)
				{
                    // Matching uses the prefixes currently held, so files generated under a
                    // different prefix are not found and their definitions stay unselected.
                    string strName = string.Format("{0}{1}.{2}", RowsetTreeClassPrefix, HelperTI.PurifyRowsetTreeName(rowsetTreeDef.AlternateName), strExt);
					if (listSource.Contains(strName))
						listRowsetTreeDef.Add(rowsetTreeDef.Name);
				}

				// first add all the available rowsetdef in the list in case
				// they would not be part of any rowsettreedef so we would not see them in the
				// complete list
				foreach (RowsetDef rowsetDef in app.RowsetDefs)
				{
                    string strName = string.Format("{0}{1}.{2}", RowsetClassPrefix, HelperTI.PurifyRowsetName(rowsetDef.AlternateName), strExt);
					if (listSource.Contains(strName))
						listRowsetDef.Add(rowsetDef.Name);
				}

				// normalize the list to keep only the root rowsetdef and merge all of them in one list
				NormalizeList(app);
			}
		}

		/// <summary>
		/// Stores the current prefixes, base classes and the two POCO booleans as registry defaults
		/// for later InitFromConfigInfo calls. Booleans are lowercased, so True is written as true,
		/// matching the comparison used when reading them.
		/// </summary>
		public void SaveToRegistry()
		{
			Utility.SetRegistryKeyValue(REGKEY_TYPEDINST, REGKEY_ROWSETTREEBASECLASS, RowsetTreeBaseClass);	
			Utility.SetRegistryKeyValue(REGKEY_TYPEDINST, REGKEY_ROWSETBASECLASS, RowsetBaseClass);	
			Utility.SetRegistryKeyValue(REGKEY_TYPEDINST, REGKEY_ROWSETTREECLASSPREFIX, RowsetTreeClassPrefix);	
			Utility.SetRegistryKeyValue(REGKEY_TYPEDINST, REGKEY_ROWSETCLASSPREFIX, RowsetClassPrefix);	
			Utility.SetRegistryKeyValue(REGKEY_TYPEDINST, REGKEY_ROWSETPROPERTYPREFIX, RowsetPropertyPrefix);	
			Utility.SetRegistryKeyValue(REGKEY_TYPEDINST, REGKEY_FIELDPROPERTYPREFIX, FieldPropertyPrefix);	
			Utility.SetRegistryKeyValue(REGKEY_TYPEDINST, REGKEY_POCOPREFIX, POCOPrefix);	
            Utility.SetRegistryKeyValue(REGKEY_TYPEDINST, REGKEY_POCOFIELDPROPERTYPREFIX, POCOFieldPropertyPrefix);
            Utility.SetRegistryKeyValue(REGKEY_TYPEDINST, REGKEY_POCOFIELDSTATEPROPERTYPREFIX, POCOFieldStatePropertyPrefix);
			Utility.SetRegistryKeyValue(REGKEY_TYPEDINST, REGKEY_GENPOCO, GeneratePOCOAdaptors.ToString().ToLower());
			Utility.SetRegistryKeyValue(REGKEY_TYPEDINST, REGKEY_USEDATACONTRACT, UseDataContract.ToString().ToLower());
		}

		/// <summary>
		/// Set the project name for typed instance
		/// </summary>
		public void SetTIProject(HelperDTE dteHelper, InfoNTier ntierInfo)
		{
			// the business objects project is used for three tiers or when the typed instance is generated in a separate project
			bool			bSeparateProject     = (ntierInfo.NTier == InfoNTier.NTierType.ThreeTiers) || (ntierInfo.TwoTierTI == InfoNTier.TwoTierOptions.TypedInstancesInSeparateAssembly);
			// bSeparateProject is tested first and is always true for three tiers, so bSame only
			// matters outside three tiers. When the mode is not three tiers and TwoTierTI is
			// neither tested option, ProjectDTE keeps its current value.
			bool			bSame                = (ntierInfo.NTier != InfoNTier.NTierType.ThreeTiers) && (ntierInfo.TwoTierTI == InfoNTier.TwoTierOptions.TypedInstancesInSameAssembly);
			string			strBOProject         = dteHelper.DefaultBusinessObjectsProjectName;

            if (bSeparateProject)
            {
                ProjectDTE = dteHelper.GetProject(strBOProject);
            }
            else if (bSame)
            {
                ProjectDTE = dteHelper.Project;
            }
		}
		#endregion



		#region IXmlSerializable Members

		/// <summary>
		/// Returning null is the usual answer for IXmlSerializable.GetSchema; the format is defined
		/// only by WriteXml and ReadXml.
		/// </summary>
		public XmlSchema GetSchema() {
			return(null);
		}

		public void ReadXml(XmlReader reader) {

			// bool.TryParse sets the field to false when the attribute is missing or not a
			// boolean, so an absent GenerateTypedInstances attribute turns that option off instead
			// of keeping the constructor default.
			bool.TryParse(reader.GetAttribute("GenerateTypedInstances"), out GenerateTypedInstances);
			bool.TryParse(reader.GetAttribute("GeneratePOCOAdaptors"), out GeneratePOCOAdaptors);
			// GetAttribute returns null for a missing attribute, so these string fields can become
			// null; the Namespace getters treat null like empty.
			m_strNamespace = reader.GetAttribute("m_strNamespace");
			m_strSecondTiersNamespace = reader.GetAttribute("m_strSecondTiersNamespace");
			RowsetTreeBaseClass = reader.GetAttribute(REGKEY_ROWSETTREEBASECLASS);
			RowsetBaseClass = reader.GetAttribute(REGKEY_ROWSETBASECLASS);
			RowsetTreeClassPrefix = reader.GetAttribute(REGKEY_ROWSETTREECLASSPREFIX);
			RowsetClassPrefix = reader.GetAttribute(REGKEY_ROWSETCLASSPREFIX);
			RowsetPropertyPrefix = reader.GetAttribute(REGKEY_ROWSETPROPERTYPREFIX);
			FieldPropertyPrefix = reader.GetAttribute(REGKEY_FIELDPROPERTYPREFIX);
			POCOPrefix = reader.GetAttribute(REGKEY_POCOPREFIX);
            POCOFieldPropertyPrefix = reader.GetAttribute(REGKEY_POCOFIELDPROPERTYPREFIX);
            POCOFieldStatePropertyPrefix = reader.GetAttribute(REGKEY_POCOFIELDSTATEPROPERTYPREFIX);
			bool.TryParse(reader.GetAttribute(REGKEY_USEDATACONTRACT), out UseDataContract);
			// Enum.Parse needs these three attributes to be present and to hold a member name as
			// written by WriteXml's ToString; a missing attribute or an unknown name throws.
			PocoPropertyType = (PocoPropertyType)Enum.Parse(typeof(PocoPropertyType), reader.GetAttribute("PocoPropertyType"));
			GenerationTiers = (GenerationTiers)Enum.Parse(typeof(GenerationTiers), reader.GetAttribute(REGKEY_GENERATIONTIERS));

			TIArchitectureType = (TIArchitectureType)Enum.Parse(typeof(TIArchitectureType), reader.GetAttribute("TIArchitectureType"));
			// Moves past the start tag of the element carrying the attributes and into its
			// children. The final ReadEndElement consumes the matching end tag.
			reader.ReadStartElement();

			reader.MoveToContent();

			string strName;
			int nCount;
			// The Count attribute drives the loop instead of scanning the children. A missing or
			// non-numeric Count gives 0, so no names are read. RowsetTreeDefs must come before
			// RowsetDefs, as WriteXml writes them.
			Int32.TryParse(reader.GetAttribute("Count"), out nCount);
			reader.ReadStartElement("RowsetTreeDefs");
			for (int i = 0; i < nCount; i++) {
				strName = reader.GetAttribute("Name");
				// Pairing ReadStartElement with ReadEndElement works because WriteXml closes each
				// item with a full end tag rather than a self-closing one.
				reader.ReadStartElement("RowsetTreeDef");

				RowsetTreeDefList.Add(strName);

				reader.ReadEndElement();
			}
			reader.ReadEndElement();

			Int32.TryParse(reader.GetAttribute("Count"), out nCount);
			reader.ReadStartElement("RowsetDefs");
			for (int i = 0; i < nCount; i++) {
				strName = reader.GetAttribute("Name");
				reader.ReadStartElement("RowsetDef");

				RowsetDefList.Add(strName);

				reader.ReadEndElement();
			}
			reader.ReadEndElement();

			// Closes the outer element whose start tag was read before the two lists.
			reader.ReadEndElement();
		}

		/// <summary>
		/// Writes every setting as an attribute of the current element before any child element, as
		/// XmlWriter requires. It then writes the two name lists as RowsetTreeDefs and RowsetDefs,
		/// each with a Count attribute. Booleans and enums use ToString, for example True or
		/// FirstTiers, which ReadXml parses back.
		/// </summary>
		public void WriteXml(XmlWriter writer) {
			writer.WriteAttributeString("GenerateTypedInstances", this.GenerateTypedInstances.ToString());
			writer.WriteAttributeString("GeneratePOCOAdaptors", this.GeneratePOCOAdaptors.ToString());
			// The backing fields are written, not the Namespace properties, so an empty namespace
			// stays empty in the XML and is resolved from the project again after reading.
			writer.WriteAttributeString("m_strNamespace", this.m_strNamespace);
			writer.WriteAttributeString("m_strSecondTiersNamespace", this.m_strSecondTiersNamespace);
			writer.WriteAttributeString(REGKEY_ROWSETTREEBASECLASS, this.RowsetTreeBaseClass);
			writer.WriteAttributeString(REGKEY_ROWSETBASECLASS, this.RowsetBaseClass);
			writer.WriteAttributeString(REGKEY_ROWSETTREECLASSPREFIX, this.RowsetTreeClassPrefix);
			writer.WriteAttributeString(REGKEY_ROWSETCLASSPREFIX, this.RowsetClassPrefix);
			writer.WriteAttributeString(REGKEY_ROWSETPROPERTYPREFIX, this.RowsetPropertyPrefix);
			writer.WriteAttributeString(REGKEY_FIELDPROPERTYPREFIX, this.FieldPropertyPrefix);
			writer.WriteAttributeString(REGKEY_POCOPREFIX, this.POCOPrefix);
            writer.WriteAttributeString(REGKEY_POCOFIELDPROPERTYPREFIX, POCOFieldPropertyPrefix);
            writer.WriteAttributeString(REGKEY_POCOFIELDSTATEPROPERTYPREFIX, POCOFieldStatePropertyPrefix);
			writer.WriteAttributeString(REGKEY_USEDATACONTRACT, UseDataContract.ToString());
			writer.WriteAttributeString("PocoPropertyType", this.PocoPropertyType.ToString());
			writer.WriteAttributeString(REGKEY_GENERATIONTIERS, this.GenerationTiers.ToString());
			writer.WriteAttributeString("TIArchitectureType", this.TIArchitectureType.ToString());

			writer.WriteStartElement("RowsetTreeDefs");

			writer.WriteAttributeString("Count", RowsetTreeDefList.Count.ToString());
			foreach (string rowsetTreeDef in RowsetTreeDefList) {
				writer.WriteStartElement("RowsetTreeDef");
				writer.WriteAttributeString("Name", rowsetTreeDef);
				// WriteFullEndElement emits an explicit end tag even for an element with no
				// content, which the read loop relies on.
				writer.WriteFullEndElement();
			}

			writer.WriteFullEndElement();

			writer.WriteStartElement("RowsetDefs");

			writer.WriteAttributeString("Count", RowsetDefList.Count.ToString());
			foreach (string rowsetDef in RowsetDefList) {
				writer.WriteStartElement("RowsetDef");
				writer.WriteAttributeString("Name", rowsetDef);
				writer.WriteFullEndElement();
			}

			writer.WriteFullEndElement();
		}
		#endregion
	}
}
