/*
 * Declares one interface whose only member is a read-only message string that implementers supply.
 */
namespace UmbrellaUIModules.ViewModels
{
    public interface ICollectionControlMessageData
    {
        string AddSameItemMessage { get; }
    }
}
