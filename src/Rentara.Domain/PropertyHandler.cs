/*
 * Copies public property values between objects by reflection, either pairing source and target
 * properties by exact name or using one property set on both objects; values are assigned as-is,
 * so reference-typed properties end up shared.
 */
using System;
using System.Reflection;

namespace Rentara.Domain
{
    [Serializable]
    public class PropertyHandler
    {
        public static void CopyProperties(PropertyInfo[] fromFields, PropertyInfo[] toFields, object fromRecord, object toRecord)
        {
            PropertyInfo fromField = null;
            PropertyInfo toField = null;

            try
            {
                // Null property arrays make the copy a silent no-op.
                if (fromFields == null) return;
                if (toFields == null) return;

                for (var i = 0; i < fromFields.Length; i++)
                {
                    fromField = fromFields[i];

                    for (var j = 0; j < toFields.Length; j++)
                    {
                        toField = toFields[j];

                        if (fromField.Name != toField.Name)
                            continue;

                        if (toField.CanWrite)
                        {
                            toField.SetValue(toRecord, fromField.GetValue(fromRecord, null), null);
                        }

                        // The search stops at the first same-named target even when it is
                        // read-only, so that property is skipped, not retried.
                        break;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static void CopyProperties(PropertyInfo[] fromFields, object fromRecord, object toRecord)
        {
            PropertyInfo fromField = null;

            try
            {
                if (fromFields == null) return;

                for (var i = 0; i < fromFields.Length; i++)
                {
                    fromField = fromFields[i];
                    if (fromField.CanWrite)
                    { 
                        // The same PropertyInfo reads fromRecord and writes toRecord, so toRecord
                        // must be of a type declaring that property or SetValue throws.
                        fromField.SetValue(toRecord, fromField.GetValue(fromRecord, null), null); 
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static void CopyProperties(Type t, object fromRecord, object toRecord)
        {
            CopyProperties(t.GetProperties(), fromRecord, toRecord);
        }

        public static void CopyProperties<T>(T fromRecord, T toRecord)
        {
            // Uses the compile-time type T, so properties found only on a derived runtime type are
            // not copied.
            CopyProperties(typeof(T), fromRecord, toRecord);
        }
    }
}
