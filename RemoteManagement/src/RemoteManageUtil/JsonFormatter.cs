/*
 * Provides two extension helpers for reading values from objects deserialized as string-keyed
 * dictionaries, alongside an empty JsonFormatter class and a one-field logchannel type.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using IDComponent.Utility;
using Microsoft.Win32;

namespace RemoteManagement.RemoteManageUtil
{
    internal class JsonFormatter
    {       
        public JsonFormatter()
        {
           
        }

      
    }

    public static class JavaScriptSerializerObjectExtensions
    {
        /// <summary>
        /// Returns null when obj is not an IDictionary&lt;string, object&gt; or the key is missing,
        /// so a missing key looks the same as a stored null.
        /// </summary>
        public static object JsonPropertyValue(this object obj, string key)
        {
            try
            {
                var dict = obj as IDictionary<string, object>;
                if (dict == null) return null;
                object foundValue;
                if (!dict.TryGetValue(key, out foundValue)) return null;
                return foundValue;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Accepts only the concrete Dictionary&lt;string, object&gt;, not other IDictionary types,
        /// and returns that same object rather than a copy.
        /// </summary>
        public static System.Collections.Generic.IDictionary<string, object> JsonPropertyNames(this object obj)
        {
            try
            {
                var dict = obj as System.Collections.Generic.Dictionary<string, object>;
                if (dict == null) return null;
                return dict;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public class logchannel
    {
        public string setting { get; set; }        
    }
}
