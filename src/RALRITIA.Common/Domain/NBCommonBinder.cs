/*
 * Maps serialized type names to types during deserialization, preferring an exact full-name match
 * among the types of NBDbTableCollection's assembly; the assemblyName argument is never read.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Runtime.Serialization;
using System.Reflection;

namespace RALRITIA.Common.Domain
{
    public class NBCommonBinder : SerializationBinder
    {
        private static readonly Type[] types = typeof(NBDbTableCollection).Assembly.GetTypes();

        public override Type BindToType(string assemblyName, string typeName)
        {
            var find = types.FirstOrDefault(x => x.FullName == typeName);

            if (find != null)
                return find;

            // The fallback strips this assembly's qualification so Type.GetType can resolve the
            // bare name.
            return Type.GetType(typeName.Replace(", RALRITIA.Common, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null", ""));
        }
    }
}
