namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// The port a device takes setting data on: the printer's print port (PJL over 9100/USB) or
    /// the web API's setting port. Phoenix and Https name the web API port, Standard the print port,
    /// as the device search sets them.
    /// </summary>
    public enum SettingCommunicationPort
    {
        PrintPort,
        PhoenixSettingPort,
        Standard = PrintPort,
        Phoenix = PhoenixSettingPort,
        Https = PhoenixSettingPort,
    }
}
