using Reactive.Bindings.Extensions;

namespace Bralenix.ViewModels.ContentVMs
{
    /// <summary>
    /// Consumable status kinds. ConsumablesInfo relies on this order: DrumStatus through
    /// DrumYStatus count as drums and every member after DrumYStatus as another consumable.
    /// </summary>
    public enum StatusType
    {
        InkTonerBkStatus = 0,

        InkTonerCStatus,

        InkTonerMStatus,

        InkTonerYStatus,

        DrumStatus,

        DrumBkStatus,

        DrumCStatus,

        DrumMStatus,

        DrumYStatus,

        BeltStatus,

        WasteBoxStatus,

        FuserStatus,

        LaserStatus,

        Pf1Status,

        Pf2Status,

        Pf3Status,

        Pf4Status,

        Pf5Status,

        PfMpStatus,
    }
}
