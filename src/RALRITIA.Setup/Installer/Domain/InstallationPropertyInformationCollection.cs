/*
 * Stores install property values in two dictionaries, one keyed by numeric index and one by
 * property object. Set and Clear keep the two in step.
 */
using RALRITIA.InstallerApi.Domain;
using System.Collections.Generic;

namespace RALRITIA.Setup.Installer.Domain
{
    public class InstallationPropertyInformationCollection
    {
        private readonly Dictionary<int, object> valuesByIndex = new Dictionary<int, object>();
        private readonly Dictionary<InstallProperty, object> valuesByProperty = new Dictionary<InstallProperty, object>();

        public void Clear()
        {
            valuesByIndex.Clear();
            valuesByProperty.Clear();
        }

        public void Set(int index, InstallProperty property, object value)
        {
            valuesByIndex[index] = value;
            // A repeated index or property overwrites its earlier value, so one index and one
            // property can end up holding different values if Set pairs them differently.
            valuesByProperty[property] = value;
        }

        /// <summary>
        /// An unknown index returns null, which looks the same as a stored null.
        /// </summary>
        public object Get(int index)
            => valuesByIndex.TryGetValue(index, out object value) ? value : null;

        public object Get(InstallProperty property)
            => valuesByProperty.TryGetValue(property, out object value) ? value : null;
    }
}
