/*
 * Groups the schema, PJL and Enum table paths and the apply mode flags shared by
 * ApplyCommandOptions and MapplyCommandOptions.
 */
namespace SettingCommand
{
    internal interface IApplyCommonOption
    {
        bool SkipVerify { get; set; }

        string SchemaPath { get; set; }

        string PjlTablePath { get; set; }

        string EnumTablePath { get; set; }

        bool Forcepjl { get; set; }

        bool ForceNative { get; set; }

        bool IgnorePjlError { get; set; }
    }
}
