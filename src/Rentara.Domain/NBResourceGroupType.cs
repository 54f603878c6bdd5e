/*
 * Declares a serializable enum that has no named members.
 */
using System;

namespace Rentara.Domain
{
    [Serializable]
    public enum NBResourceGroupType
    {
    }
}
