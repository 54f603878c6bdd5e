/*
 * Carries the name and user account of an IIS application pool.
 */
namespace RALRITIA.Common.Domain.IIS
{
	public class IISApplicationPool
	{
		#region Properties

		public string Name { get; set; }

		public string Username { get; set; }

		#endregion
	}
}
