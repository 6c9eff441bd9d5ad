/*
 * Makes Json.NET treat properties with a non-public setter as writable, so types whose setters are
 * private or protected, such as FirmwareInfo and ProfileCollection, can be filled during
 * deserialization.
 */
using System.Reflection;

using Newtonsoft.Json.Serialization;

namespace CBProFirmwareUtils
{
    public class JsonDotNetContractResolver : DefaultContractResolver
    {
        protected override Newtonsoft.Json.Serialization.JsonProperty CreateProperty(MemberInfo member, Newtonsoft.Json.MemberSerialization memberSerialization)
        {
            var prop = base.CreateProperty(member, memberSerialization);
            if (!prop.Writable) // work around bug in Json.NET not letting us SetValue to read-only properties
            {
                var property = member as PropertyInfo;
                if (property != null)
                {
                    // GetSetMethod(true) also finds non-public setters; a property with no setter
                    // at all stays read-only.
                    prop.Writable = property.GetSetMethod(true) != null;
                }
            }
            return prop;
        }
    }
}
