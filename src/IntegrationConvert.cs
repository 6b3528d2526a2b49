using System;
using Newtonsoft.Json;

namespace Integration
{
    public static class IntegrationConvert
    {
        /// <summary>
        /// The date the database stores for "no date" (SQL Server's date for an empty value).
        /// </summary>
        public static readonly DateTime DBMinimumDate = new DateTime(1900, 1, 1);

        /// <summary>
        /// Parses JSON text into a dynamic Newtonsoft object; null when the text is not JSON.
        /// </summary>
        public static dynamic JsonToDynamicObject(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<dynamic>(json);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// Serialises an object to JSON; [DataContract] classes give their [DataMember] fields.
        /// </summary>
        public static string ClassToJson(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// "" for null, else the value's text.
        /// </summary>
        public static string ToString(object value)
        {
            return value == null ? "" : value.ToString();
        }

        /// <summary>
        /// The first length characters, or the whole string when it is shorter.
        /// </summary>
        public static string LeftString(string value, int length)
        {
            if (value == null || value.Length <= length)
            {
                return value;
            }
            return value.Substring(0, length);
        }

        /// <summary>
        /// 0 for null, blank or a value that is not a whole number.
        /// </summary>
        public static int ToInt32(object value)
        {
            int result;
            return int.TryParse(ToString(value).Trim(), out result) ? result : 0;
        }
    }
}
