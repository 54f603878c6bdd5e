/*
 * Data-contract records for XML file edits: a file name, nodes selected by XPath, and for each
 * node a value and attribute name/value pairs.
 */
using System.Runtime.Serialization;

namespace RALRITIA.InstallerApi.Domain
{
	[DataContractAttribute]
	public class InstallXml
	{
		[DataMemberAttribute]
		public string Filename { get; set; }
		[DataMemberAttribute]
		public InstallXmlNode[] Nodes { get; set; }
	}

	[DataContractAttribute]
	public class InstallXmlNode
	{

		/// <summary>
		/// The XPath string selects the target node; Attributes and Value describe what to set on
		/// it, and either may be null when unset.
		/// </summary>
		[DataMemberAttribute]
		public string XPath { get; set; }
		[DataMemberAttribute]
		public InstallXmlNodeAttribute[] Attributes { get; set; }
		[DataMemberAttribute]
		public string Value { get; set; }
	}

	[DataContractAttribute]
	public class InstallXmlNodeAttribute
	{
		[DataMemberAttribute]
		public string Name { get; set; }
		[DataMemberAttribute]
		public string Value { get; set; }
	}
}
