using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace DesktopAppWPF.Common
{
    /// <summary>
    /// JSON of the [DataContract] types exchanged with the phone agent; enums go as numbers.
    /// </summary>
    public static class JsonUtils
    {
        public static string GetJson<T>(T obj)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            using (MemoryStream ms = new MemoryStream())
            {
                serializer.WriteObject(ms, obj);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        /// <summary>
        /// Returns default(T) for text that is not JSON of T; callers check for null.
        /// </summary>
        public static T ParseFromJson<T>(string json)
        {
            try
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                    return (T)serializer.ReadObject(ms);
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteFile("ParseFromJson<" + typeof(T).Name + "> err:" + ex.Message, LogType.Normal);
                return default(T);
            }
        }
    }
}
