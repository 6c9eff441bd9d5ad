/*
 * Supplies the Json.NET settings that the serializer calls in this code use: a resolver that
 * allows non-public setters, Version written as a string, and null values skipped on both write
 * and read.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace CBProFirmwareUtils
{
    public class JsonSettings
    {
        private static JsonSerializerSettings _JsonSettings;
        public static JsonSerializerSettings Default
        {
            get
            {
                // Created on first use and shared after that; a caller that needs its own copy to
                // change calls NewDefault.
                if (_JsonSettings == null)
                    _JsonSettings = NewDefault();

                return _JsonSettings;
            }
        }

        public static JsonSerializerSettings NewDefault()
        {
            return new JsonSerializerSettings
            {
                ContractResolver = new JsonDotNetContractResolver(),
                Converters = { new VersionConverter() },
                NullValueHandling = NullValueHandling.Ignore,
            };
        }
    }
}
