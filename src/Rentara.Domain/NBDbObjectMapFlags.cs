using System;

namespace Rentara.Domain
{
    /// <summary>
    /// How a field of an object maps to its database column
    /// </summary>
    [Flags]
    public enum NBDbObjectMapFlags
    {
        None = 0,
        Key = 1,
        OnlyOnInsert = 2,
        AutoIncrease = 4,
        AutoIncreaseWithoutWhere = 8
    }
}
