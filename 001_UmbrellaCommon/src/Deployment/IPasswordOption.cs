/*
 * Exposes a single settable password string to the types that implement it.
 */
namespace Umbrella.Common.Deployment
{
    public interface IPasswordOption
    {
        string Password { get; set; }
    }
}
