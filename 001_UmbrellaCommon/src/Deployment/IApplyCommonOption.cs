/*
 * Settings shared by apply operations: schema and table paths, skipping verification, ignoring PJL
 * errors.
 */
namespace Umbrella.Common.Deployment
{
    public interface IApplyCommonOption
    {
        bool SkipVerify { get; set; }
        string SchemaPath { get; set; }
        string PjlTablePath { get; set; }
        string EnumTablePath { get; set; }
        bool IgnorePjlError { get; set; }
    }
}
