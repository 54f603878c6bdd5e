namespace RALRITIA.Setup.Domain
{
    /// <summary>
    /// The database update script of a version (VersionID), or of updates from a version (~VersionID)
    /// </summary>
    public class NBUpdateScript
    {
        public int VersionID { get; set; }

        public string Script { get; set; }
    }
}
