namespace Rentara.Domain
{
    /// <summary>
    /// A component that holds a name value pair
    /// </summary>
    public interface INameValue
    {
        /// <summary>
        /// Both members are settable, so implementers must accept writes.
        /// </summary>
        string Name { get; set; }
        string Value { get; set; }
    }
}
