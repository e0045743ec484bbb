// Stand-in for the client's JSON helpers (PELDEBEX.Utils.Json, absent) on Newtonsoft.Json. Members are
// read and written by their public properties whatever data-contract attributes a class carries, so that
// an object can be copied into a derived reader class through JSON.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace PELDEBEX.Utils.Json
{
    public static class JsonExtensions
    {
        private static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            ContractResolver = new PublicMembersResolver(),
            NullValueHandling = NullValueHandling.Ignore
        };

        public static string ToJson(this object value)
        {
            return JsonConvert.SerializeObject(value, s_settings);
        }

        public static T FromJson<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json, s_settings);
        }

        private sealed class PublicMembersResolver : DefaultContractResolver
        {
            public PublicMembersResolver()
            {
                IgnoreSerializableAttribute = true;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                return base.CreateProperties(type, MemberSerialization.OptOut);
            }
        }
    }
}

// OutlookReader imports this namespace for reading a named property of an object.
namespace PELDEBEX.Client.Confirm
{
    public static class ObjectExtensions
    {
        public static object GetValue(this object value, string propertyName)
        {
            return value?.GetType().GetProperty(propertyName)?.GetValue(value);
        }
    }
}
