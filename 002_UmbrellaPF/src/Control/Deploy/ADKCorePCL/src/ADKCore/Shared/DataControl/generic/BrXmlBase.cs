using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.generic
{
    /// <summary>
    /// Base of the capability documents' parts: the XML schema-instance namespace and the keys under
    /// which a part writes itself into its JSON form.
    /// </summary>
    public class BrXmlBase
    {
        protected const string W3_XSI = "http://www.w3.org/2001/XMLSchema-instance";

        protected static string JsonKey(string name)
        {
            return name;
        }

        protected static string JsonKey(Type type)
        {
            return JsonKey(TypeName(type));
        }

        /// <summary>A list is keyed by its item's name with "List" after it.</summary>
        protected static string JsonKey(string name, bool isList)
        {
            return isList ? name + "List" : name;
        }

        protected static string JsonKey(Type type, bool isList)
        {
            return JsonKey(TypeName(type), isList);
        }

        /// <summary>A value held as another type is keyed "name:itemType".</summary>
        protected static string JsonKey(string name, Type itemType, bool isList = false)
        {
            return JsonKey(itemType == null ? name : name + ":" + TypeName(itemType), isList);
        }

        protected static string JsonKey(Type type, Type itemType, bool isList)
        {
            return JsonKey(TypeName(type), itemType, isList);
        }

        private static string TypeName(Type type)
        {
            var name = type.Name;
            var tick = name.IndexOf('`');
            return tick < 0 ? name : name.Substring(0, tick);
        }
    }

    /// <summary>The root of an XML document the device answers, read with the XmlSerializer.</summary>
    public abstract class BrXmlRootElement : BrXmlBase
    {
        public static T Parse<T>(Stream stream) where T : BrXmlRootElement
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }

        public abstract bool isSuccess();
    }

    public interface IStringName
    {
        string GetNameString();
    }

    public interface IBrFindAllChecker<T>
    {
        bool Equal(T item);
    }

    /// <summary>A JSON object that leaves out the keys whose value is null.</summary>
    public class BrJsonObject
    {
        private readonly JObject _json = new JObject();

        public int Length => _json.Count;

        public void put(string key, object value)
        {
            if (value != null)
            {
                _json[key] = BrUtility.ToToken(value);
            }
        }

        internal JToken Token => _json;

        public override string ToString()
        {
            return _json.ToString(Formatting.None);
        }
    }

    public class BrJsonArray
    {
        private readonly JArray _json = new JArray();

        public int Length => _json.Count;

        public void Put(object value)
        {
            _json.Add(value == null ? JValue.CreateNull() : BrUtility.ToToken(value));
        }

        internal JToken Token => _json;

        public override string ToString()
        {
            return _json.ToString(Formatting.None);
        }
    }

    public static class BrUtility
    {
        public static List<T> FindAll<T>(List<T> list, IBrFindAllChecker<T> checker)
        {
            return list.FindAll(checker.Equal);
        }

        /// <summary>Null for a missing or empty list, else the names of its values.</summary>
        public static BrJsonArray CreateJsonArray<T>(List<T> list)
        {
            if (list == null || list.Count == 0)
            {
                return null;
            }
            var array = new BrJsonArray();
            foreach (var item in list)
            {
                array.Put(item.ToString());
            }
            return array;
        }

        public static BrJsonObject SafeToJsonObject(capabilities.IBrCapsBase caps)
        {
            return caps?.toJsonObject();
        }

        internal static JToken ToToken(object value)
        {
            switch (value)
            {
                case BrJsonObject obj:
                    return obj.Token;
                case BrJsonArray array:
                    return array.Token;
                default:
                    return JToken.FromObject(value);
            }
        }
    }
}
