/*
 * Carries the identity, binding and path details of one IIS web site.
 */
namespace RALRITIA.Common.Domain.IIS
{
	public class IISSite
	{
		public long ID { get; set; }
		public string Name { get; set; }
		public string Protocol { get; set; }
		public string Binding { get; set; }
		public string PhysicalPath { get; set; }
		public string Host { get; set; }
	}
}
