/*
 * Which dashboard view is shown: data, no data or waiting.
 */
namespace Bralenix.ViewModels.Dashboard
{
    public enum PageType
    {
        Data,

        NoData,

        Waiting,
    }
}
