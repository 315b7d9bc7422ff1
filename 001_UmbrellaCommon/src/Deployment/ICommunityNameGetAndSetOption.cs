/*
 * Holds two community name strings, one for get, one for set.
 */
namespace Umbrella.Common.Deployment
{
    public interface ICommunityNameGetAndSetOption
    {
        string CommunityNameGet { get; set; }
        string CommunityNameSet { get; set; }
    }
}
