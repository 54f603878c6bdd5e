/*
 * Plain list type for column comparison results, with no added behaviour.
 */
using System.Collections.Generic;

namespace RALRITIA.Common.Domain
{
    public class NBDbColumnCompareResultCollection : List<NBDbColumnCompareResult>
    {
    }
}
