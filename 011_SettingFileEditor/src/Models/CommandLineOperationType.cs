/*
 * Maps each command-line operation to the switch text in its StringValue attribute, such as
 * "/Debug" for Debug.
 */
using UmbrellaUIModules.Models;

namespace SettingFileEditor.Models
{
    /// <summary>
    /// コマンドライン操作
    /// </summary>
    public enum CommandLineOperationType
    {
        [StringValueAttribute("/Debug")]
        Debug,
        [StringValueAttribute("/LangTest")]
        LanguageTest,
        [StringValueAttribute("/SelectLang")]
        SelectLang
    }
}
