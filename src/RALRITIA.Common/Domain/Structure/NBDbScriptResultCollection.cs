/*
 * Plain list type for script results, with no added behaviour.
 */
using System.Collections.Generic;

namespace RALRITIA.Common.Domain
{
    public class NBDbScriptResultCollection : List<NBDbScriptResult>
    {
    }
}
