/*
 * Declares a serializable data action enum whose only member is Insert.
 */
using System;

namespace RALRITIA.Common.Domain
{
    [Serializable()]
    public enum DBMDataActionType
    {
        Insert
    }
}
