/*
 * Data-contract description of one installable part, covering service, web application, database,
 * file, registry, XML and upgrade settings. The four collection-class properties are created
 * lazily on read, so they are never null when read. The plain array properties, such as
 * OdbcDataSources, CopyFiles and Exec, have no default and stay null when absent. Consumers must
 * null-check the arrays but not the lists.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RALRITIA.InstallerApi.Domain
{
	[DataContractAttribute]
	public class InstallPart
	{
		/// <summary>
		/// The constructor runs only for code-created instances; DataContractSerializer bypasses
		/// it, so a deserialized part whose data lacks NBConnectionPath can still hold null there.
		/// </summary>
		public InstallPart()
		{
			NBConnectionPath = "";
		}
		[DataMemberAttribute]
		public string Name { get; set; }

		[DataMemberAttribute]
		public string Description { get; set; }

		[DataMemberAttribute]
		public bool IsService { get; set; }

		[DataMemberAttribute]
		public string ServiceName { get; set; }

		[DataMemberAttribute]
		public string ServiceExe { get; set; }

		[DataMemberAttribute]
		public string InstallFiles { get; set; }

		[DataMemberAttribute]
		public string DefaultInstallPath { get; set; }

		[DataMemberAttribute]
		public bool IsWebApplication { get; set; }

		[DataMemberAttribute]
		public string DefaultVDir { get; set; }

		[DataMemberAttribute]
		public string WebConfigCustomLocation { get; set; }

		[DataMemberAttribute]
		public string RegPath { get; set; }

		InstallVDirList m_virtualDirectories = null;
		[DataMemberAttribute]
		public InstallVDirList VirtualDirectories
		{
			// Lazy creation means assigning null and then reading returns a new empty list, not
			// null; the same holds for the other lazily created lists below.
			get 
			{
				if (m_virtualDirectories == null)
					m_virtualDirectories = new InstallVDirList();
				return m_virtualDirectories; 
			}
			set { m_virtualDirectories = value; }
		}
		InstallVDirList m_removeVirtualDirectories = null;
		[DataMemberAttribute]
		public InstallVDirList RemoveVirtualDirectories
		{
			// Kept separate from VirtualDirectories, so adding and removing directories are two
			// independent lists of the same InstallVDir type.
			get
			{
				if (m_removeVirtualDirectories == null)
					m_removeVirtualDirectories = new InstallVDirList();
				return m_removeVirtualDirectories;
			}
			set { m_removeVirtualDirectories = value; }
		}

		[DataMemberAttribute]
		public string DefaultApplicationPool { get; set; }

		[DataMemberAttribute]
		public string PoolRuntimeVersion { get; set; }

		[DataMemberAttribute]
		public bool PoolForce32Bit { get; set; }

		[DataMemberAttribute]
		public bool IsCgi { get; set; }

		[DataMemberAttribute]
		public bool HasDb { get; set; }

		[DataMemberAttribute]
		public string NBConnectionPath { get; set; }

		/// <summary>
		/// These initializers only restate the bool default of false; on deserialization they do
		/// not run, and an absent member still reads false.
		/// </summary>
		[DataMemberAttribute]
		public bool SupportEncryptedConnectionString { get; set; } = false;

		[DataMemberAttribute]
		public bool SupportConnectionStringIdent { get; set; } = false;

		[DataMemberAttribute]
		public bool SupportIISPreload { get; set; } = false;

		[DataMemberAttribute]
		public InstallOdbc[] OdbcDataSources { get; set; }

		/// <summary>
		/// The script properties are plain strings with no default, so an unset script is null, not
		/// empty.
		/// </summary>
		[DataMemberAttribute]
		public string Script { get; set; }

		[DataMemberAttribute]
		public string DbCheckNotEmptyScript { get; set; }

		[DataMemberAttribute]
		public string DbNotEmptyPreInstallScript { get; set; }

		[DataMemberAttribute]
		public string DbNotEmptyPostInstallScript { get; set; }

		[DataMemberAttribute]
		public string[] WriteAccessPaths { get; set; }

		[DataMemberAttribute]
		public string[] CreateDirectories { get; set; }

		[DataMemberAttribute]
		public InstallCopy[] CopyFiles { get; set; }

		[DataMemberAttribute]
		public InstallCopy[] CopyDirectories { get; set; }

		[DataMemberAttribute]
		public string[] DeleteFiles { get; set; }

		[DataMemberAttribute]
		public InstallRegistry[] RegistryUpdates { get; set; }

		InstallPropertyList m_properties = null;
		[DataMemberAttribute]
		public InstallPropertyList Properties
		{
			get 
			{
				if (m_properties == null)
					m_properties = new InstallPropertyList();
				return m_properties; 
			}
			set { m_properties = value; }
		}

		InstallWebConfigUpdateList m_webConfigChanges = null;
		[DataMemberAttribute]
		public InstallWebConfigUpdateList WebConfigChanges
		{
			get
			{
				if (m_webConfigChanges == null)
					m_webConfigChanges = new InstallWebConfigUpdateList();

				return m_webConfigChanges;
			}
			set { m_webConfigChanges = value; }
		}

		List<string> m_propertyScripts = null;
		[DataMemberAttribute]
		public List<string> PropertyScripts
		{
			get
			{
				// Each read after creation returns the same List instance, so callers can Add to
				// it directly and the part keeps the entries.
				if (m_propertyScripts == null)
					m_propertyScripts = new List<string>();
				return m_propertyScripts; 
			}
			set { m_propertyScripts = value; }
		}

		[DataMemberAttribute]
		public InstallXml[] XmlDocuments { get; set; }

		[DataMemberAttribute]
		public InstallFileReplaceRegex[] FileRegex { get; set; }

		[DataMemberAttribute]
		public string[] Exec { get; set; }

		[DataMemberAttribute]
		public string[] DataPaths { get; set; }

		[DataMemberAttribute]
		public InstallUpgrade Upgrade { get; set; }

		/// <summary>
		/// Same type as InstallManifest.DotnetVersionRequirements, so requirements can be given per
		/// part as well as for the whole manifest.
		/// </summary>
		[DataMemberAttribute]
		public DotnetVersionRequirement[] DotnetVersionRequirements { get; set; }
	}

	/// <summary>
	/// Named subclass of List&lt;InstallPart&gt;, giving the serializer and callers one concrete
	/// collection type for parts.
	/// </summary>
	public class InstallPartList : List<InstallPart>
	{
	}
}
