/*
 * Base for the port kinds: it holds a name, a port type and a destination, and subclasses only
 * choose the type and, for network ports, the destination.
 */
using System;

namespace Umbrella.PF.Interface.Printer
{
    public abstract class CommonPort : IPort
    {
        /// <summary>
        /// The destination defaults to the port name.
        /// </summary>
        protected CommonPort(string portName, PortType portType)
            : this(portName, portName, portType)
        {
        }

        protected CommonPort(string portName, string destination, PortType portType)
        {
            Name = portName;
            Type = portType;
            Destination = destination;
        }

        /// <summary>
        /// 例えば、Usb Urlなど。
        /// </summary>
        public virtual string? Destination { get; }


        public string Name { get; }
        public PortType Type { get; }


        public override string ToString()
        {
            return Name;
        }
    }
}
