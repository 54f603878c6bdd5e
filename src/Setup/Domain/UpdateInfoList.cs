/*
 * Named list type of UpdateInfo entries that adds no members.
 */
using System.Collections.Generic;

namespace RALRITIA.Setup.Domain
{
    public class UpdateInfoList : List<UpdateInfo>
    {
    }
}
