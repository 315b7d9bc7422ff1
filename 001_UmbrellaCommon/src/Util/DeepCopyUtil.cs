/*
 * Makes deep copies by serializing an object graph with BinaryFormatter into a memory stream and
 * then deserializing it back. Any failure while serializing or deserializing gives null instead of
 * an exception. The generic extension method wraps the untyped one and casts its result.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Umbrella.Common.Util
{
    public static class DeepCopyUtil
    {
        /// <summary>
        /// オブジェクトのディープコピーを作成する。BinaryFormatterを使ってシリアライズ/デシリアライズを行う。
        /// ※シリアライズはできるがデシリアライズができないオブジェクトについてはnullで返る。
        /// ※基本的にSerializable属性がついていれば問題なくディープコピーできる。
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static object DeepCopy(object obj)
        {
            object retval;
            var bf = new BinaryFormatter();
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    // Throws, and so returns null, if any object in the graph is not serializable.
                    bf.Serialize(ms, obj);
                    // Rewinds the stream so that Deserialize reads from the first byte written.
                    ms.Position = 0;
                    retval = bf.Deserialize(ms);
                }
            }
            catch (Exception)
            {
                return null;
            }
            return retval;
        }

        /// <summary>
        /// オブジェクトのディープコピーを作成する。BinaryFormatterを使ってシリアライズ/デシリアライズを行う。
        /// ※シリアライズはできるがデシリアライズができないオブジェクトについてはnullで返る。
        /// ※基本的にSerializable属性がついていれば問題なくディープコピーできる。
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T DeepCopyTo<T>(this T obj)
             where T : class
        {
            // Null when the copy fails, or when the copy is not a T.
            return DeepCopy(obj) as T;
        }
    }
}
