using System;

namespace Rentara.Domain
{
    /// <summary>
    /// The kind of an attribute
    /// </summary>
    [Serializable]
    public enum AttributeType
    {
        /// <summary>
        /// The only member, so a default AttributeType is USER.
        /// </summary>
        USER
    }
}
