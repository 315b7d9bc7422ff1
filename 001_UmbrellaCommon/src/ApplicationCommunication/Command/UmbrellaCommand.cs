using System.ComponentModel.DataAnnotations.Schema;

namespace Umbrella.Common.ApplicationCommunication.Command
{
    /// <summary>
    /// A command passed between the service and the programs, and kept in the UmbrellaCommand table.
    /// </summary>
    [Table("UmbrellaCommand")]
    public class UmbrellaCommand
    {
    }
}
