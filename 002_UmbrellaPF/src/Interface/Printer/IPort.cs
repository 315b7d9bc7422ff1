namespace Umbrella.PF.Interface.Printer
{
    /// <summary>
    /// Port information.
    /// </summary>
    public interface IPort
    {
        /// <summary>
        /// Gets the name of port.
        /// </summary>
        /// <value>The name of port.</value>
        string Name { get; }

        /// <summary>
        /// Gets the port type.
        /// </summary>
        /// <value>The port type.</value>
        PortType Type { get; }

        /// <summary>
        /// Gets the destination setting.
        /// </summary>
        /// <value>The destination.</value>
        string Destination { get; }
    }
}
