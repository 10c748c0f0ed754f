/*
 * Wraps JavaScriptSerializer for JSON text. Serialize drops null-valued properties through
 * NullPropertiesConverter, and Deserialize reads into a reference type. Both methods catch every
 * exception, log it only in debug mode, and return an empty string or null instead. That means
 * callers see the same result for a failure as for null or empty input.
 */
using HPSACommand;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.Script.Serialization;

namespace IXVEVO.SupportAssistant.Engine.Utils
{
    public static class SerializeUtil
    {
        public static string Serialize<T>(T t)
        {
            try
            {
                if (t == null)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Input object is null in Serialize", DebugLog.IndentType.None);
                    }
                    return string.Empty;
                }
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                // The converter claims every type in this assembly, so objects of those types lose
                // their null properties. Types from other assemblies are serialized by the default
                // rules.
                serializer.RegisterConverters(new[] { new NullPropertiesConverter() });
                return serializer.Serialize(t);
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in Serialize: " + e.Message, DebugLog.IndentType.None);
                }
                return string.Empty;
            }
        }

        public static T Deserialize<T>(string input) where T : class
        {
            try
            {
                if (string.IsNullOrEmpty(input))
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Input string is empty in Deserialize", DebugLog.IndentType.None);
                    }
                    return null;
                }
                JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
                // No converter is registered here, so reading uses the default mapping and never
                // reaches the converter's Deserialize, which only throws NotSupportedException.
                return jsonSerializer.Deserialize<T>(input);
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in Deserialize: " + e.Message, DebugLog.IndentType.None);
                }
                return null;
            }
        }
    }

    internal class NullPropertiesConverter : JavaScriptConverter
    {
        public override object Deserialize(IDictionary<string, object> dictionary, Type type, JavaScriptSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override IDictionary<string, object> Serialize(object obj, JavaScriptSerializer serializer)
        {
            var result = new Dictionary<string, object>();
            // Only public properties are returned here; fields are never written by this
            // converter.
            var properties = obj.GetType().GetProperties();

            foreach (PropertyInfo prop in properties)
            {
                // A property is emitted only if it carries no ScriptIgnore attribute (inherited
                // ones included) and its value is non-null. For example, {Name="a", Id=null}
                // becomes {"Name":"a"}. The getter runs even for ignored properties, because the
                // value is read before the test.
                var ignoreAttrs = prop.IsDefined(typeof(ScriptIgnoreAttribute), inherit: true);
                var propValue = prop.GetValue(obj, BindingFlags.Public, null, null, null);
                if (propValue != null && !ignoreAttrs)
                {
                    result.Add(prop.Name, propValue);
                }
            }

            return result;
        }

        public override IEnumerable<Type> SupportedTypes => GetType().Assembly.GetTypes();
    }
}
