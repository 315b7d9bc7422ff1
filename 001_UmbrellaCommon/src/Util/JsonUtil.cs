/*
 * Wraps Newtonsoft.Json so that parse and serialize failures come back as null or default values
 * instead of exceptions; only the two Serialize overloads log the failure. Lists use a two-level
 * form: GetStringFromClassList serializes each item to its own JSON string and then serializes the
 * array of those strings. GetClassListFromString undoes both steps, so the two only work as a
 * pair.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Umbrella.Common.Log;
using Umbrella.Common.Data.Log;
using System.Linq;

namespace Umbrella.Common.Util
{
    public static class JsonUtil
    {
        /// <summary>
        /// Parses a JSON object leaving date strings as strings, so that no time zone conversion
        /// changes them (the setting file editor, 011).
        /// </summary>
        public static Newtonsoft.Json.Linq.JObject ParseToJObjectWoTimeZoneConversion(string json)
        {
            // DateParseHandling.None makes the reader keep date-like values as string tokens
            // instead of DateTime values.
            using (var reader = new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                return Newtonsoft.Json.Linq.JObject.Load(reader);
            }
        }

        /// <summary>
        /// Json文字列をClassにデシリアライズ
        /// </summary>
        /// <typeparam name="T">デシリアル対象Class</typeparam>
        /// <param name="json">Json文字列</param>
        /// <returns>デシリアル結果（失敗時はnull）</returns>
        public static T Deserialize<T>(this string json)
            where T:class
        {
            try
            {
                // Any exception, null input included, gives null; JSON text "null" also yields
                // null, so a null result alone does not show a failure.
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch(Exception ex)
            {
                return null;
            }
        }

        /// <summary>Deserialize for value types (tuples, bool): default(T) when the text does not parse.</summary>
        public static T DeserializeStruct<T>(string json)
            where T : struct
        {
            try
            {
                // Invalid or null input gives default(T), for example false for bool, which looks
                // the same as a parsed false.
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Classをシリアライズ(Json文字列に変換)
        /// </summary>
        /// <typeparam name="T">対象Class</typeparam>
        /// <param name="classInstance">Classインスタンス</param>
        /// <returns>Json文字列（失敗時はnull）</returns>
        public static string Serialize<T>(T classInstance)
        {
            try
            {
                // Output is indented; a failure is logged with the full exception before null is
                // returned.
                return JsonConvert.SerializeObject(classInstance, Formatting.Indented);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Json, $"{ex}");
                return null;
            }
        }

        public static string Serialize<T>(T classInstance, JsonSerializerSettings settings)
        {
            try
            {
                return JsonConvert.SerializeObject(classInstance, Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Json, $"{ex}");
                return null;
            }
        }

        /// <summary>
        /// Json文字列をClassListにデシリアライズ
        /// </summary>
        /// <typeparam name="T">デシリアル対象Class</typeparam>
        /// <param name="json">Json文字列</param>
        /// <returns>デシリアル結果（失敗時はnull）</returns>
        public static List<T> GetClassListFromString<T>(string json)
            where T:class
        {
            try
            {
                // Each array element is itself JSON text for one T, and an element that fails to
                // parse becomes a null entry instead of failing the whole list.
                return JsonConvert.DeserializeObject<List<string>>(json)
                            .Select(Deserialize<T>)
                            .ToList();
            }
            catch(Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// ClassListをシリアライズ(Json文字列に変換)
        /// </summary>
        /// <typeparam name="T">対象ClassList</typeparam>
        /// <param name="classList">ClassListインスタンス</param>
        /// <returns>Json文字列（失敗時はnull）</returns>
        public static string GetStringFromClassList<T>(List<T> classList)
        {
            try
            {
                // An item whose serialization fails becomes a null array element, while a null
                // list throws inside Select and gives null.
                return JsonConvert.SerializeObject(classList.Select(Serialize<T>), Formatting.Indented);
            }
            catch(Exception ex)
            {
                return null;
            }
        }


    }
}
