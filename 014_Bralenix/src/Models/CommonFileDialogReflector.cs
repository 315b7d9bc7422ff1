/*
 * Sets the label of a CommonFileDialog's OK button by calling members that the dialog's public API
 * does not expose, using reflection. The two CallMethod helpers look up an instance method by
 * name, public or not, and invoke it. When the type or method is not found, they return null
 * instead of calling anything. SetOkButtonText chains these helpers: it prepares the native
 * dialog, fetches it, then calls SetOkButtonLabel through an interface type that it looks up
 * inside the Windows Forms assembly.
 */
using System;
using System.Reflection;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace Bralenix.Models
{
    /// <summary>
    /// CommonFileDialog（WindowsAPICodePack-Shell）でリフレクションを使って好きなことをする
    /// </summary>
    public static class CommonFileDialogReflector
    {
        /// <summary>
        /// インスタンスメソッドのヘルパー
        /// </summary>
        /// <param name="obj">メソッドをコールするオブジェクト</param>
        /// <param name="func">メソッド名</param>
        /// <param name="parameters">メソッドのパラメータ</param>
        /// <returns></returns>
        public static object CallMethod(object obj, string func, object[] parameters)
        {
            Type t = obj.GetType();
            // The lookup searches the runtime type of obj with Flag, so non-public instance
            // methods are included; an unknown name gives null and the helper returns null.
            MethodInfo method = t.GetMethod(func, Flag);
            return method?.Invoke(obj, parameters);
        }

        /// <summary>
        /// 引数tを指定して取り出すためのヘルパー
        /// </summary>
        /// <param name="t">メソッドの取り出し先を指すオブジェクトの型を指定</param>
        /// <param name="obj">メソッドの取り出し先を指すオブジェクト</param>
        /// <param name="func">メソッド名</param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static object CallMethod(Type t, object obj, string func, object[] parameters)
        {
            // Searches t rather than obj's own type, so a method declared on an interface can be
            // invoked on an object that implements it; a null t or an unknown name returns null.
            MethodInfo method = t?.GetMethod(func, Flag);
            return method?.Invoke(obj, parameters);
        }

        /// <summary>
        /// OKボタンのテキストを設定する
        /// </summary>
        /// <param name="folderDialog"></param>
        /// <param name="text"></param>
        public static void SetOkButtonText(CommonFileDialog folderDialog, string text)
        {
            // Only the empty string skips the work; any other text, including null, goes on to the
            // reflection calls.
            if (text == string.Empty)
                return;

            // Prepares the native dialog before the next line fetches it.
            _ = CallMethod(folderDialog, "InitializeNativeFileDialog", null);
            object nativeFileDialog = CallMethod(folderDialog, "GetNativeFileDialog", null);
            Type _rType = typeof(System.Windows.Forms.Form);
            // The interface is found by name, as a nested type of FileDialogNative, in the
            // namespace and assembly of System.Windows.Forms.Form; if that lookup fails, the type
            // is null and no label is set.
            _ = CallMethod(_rType.Assembly.GetType(_rType.Namespace + ".FileDialogNative")?.GetNestedType("IFileDialog", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public), nativeFileDialog, "SetOkButtonLabel", new object[] { text });
        }

        /// <summary>
        /// Instance methods of any visibility; static methods are not searched.
        /// </summary>
        private const BindingFlags Flag = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    }
}
