/*
 * Adapts address, address range, node name and schedule values to ISettingInformation so they can
 * share one list control. ToString provides both the displayed text and the key for duplicate
 * checks. ISettingInformationHelper adds extension methods that wrap single values or whole
 * sequences. The sequence versions are lazy Select projections, so new wrappers are created each
 * time they are enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using UmbrellaUIModules.Models;
using System;

namespace UmbrellaUIModules.ViewModels
{
    internal class IPAddressInformation : ISettingInformation
    {
        public IPAddressInformation(IPAddress ipAddress)
        {
            this.Address = ipAddress;
        }

        public IPAddress Address { get; }

        public override string ToString()
        {
            // A null address gives null text rather than throwing.
            return this.Address?.ToString();
        }
    }

    internal class IPAddressRangeInformation : ISettingInformation
    {
        public IPAddressRangeInformation(UnicastAddressRange unicastAddressRange)
        {
            this.UnicastAddressRange = unicastAddressRange;
        }

        public UnicastAddressRange UnicastAddressRange { get; }

        public override string ToString() {
            return this.UnicastAddressRange?.ToString();
        }
    }

    internal class NodeNameInformation : ISettingInformation
    {
        public NodeNameInformation(string nodename)
        {
            this.NodeName = nodename;
        }

        public string NodeName { get; }

        public override string ToString()
        {
            // The name is returned as given, and the list compares strings with ==. So names that
            // differ only in case count as different items.
            return this.NodeName;
        }
    }

    internal class ScheduleInformation : ISettingInformation
    {
        public ScheduleInformation(Schedule schedule)
        {
            this.Schedule = schedule;
        }

        public Schedule Schedule { get; }

        public override string ToString()
        {
            return this.Schedule?.ToString();
        }
    }


    internal static class ISettingInformationHelper
    {
        public static ISettingInformation ToISettingInformation(this IPAddress ipAddress)
        {
            return new IPAddressInformation(ipAddress);
        }

        public static ISettingInformation ToISettingInformation(this UnicastAddressRange unicastAddressRange)
        {
            return new IPAddressRangeInformation(unicastAddressRange);
        }

        /// <summary>
        /// This overload applies to any string, so every string converts to a node-name item.
        /// </summary>
        public static ISettingInformation ToISettingInformation(this String nodename)
        {
            return new NodeNameInformation(nodename);
        }

        public static ISettingInformation ToISettingInformation(this Schedule schedule)
        {
            return new ScheduleInformation(schedule);
        }

        /// <summary>
        /// Turns one item into a one-element array for callers that need a sequence.
        /// </summary>
        public static IEnumerable<ISettingInformation> ToEnumerable(this ISettingInformation self)
        {
            return new[] { self };
        }

        public static IEnumerable<ISettingInformation> ToISettingInformation(this IEnumerable<IPAddress> addressList)
        {
            // Lazy, like the other sequence overloads: wrapping happens only when the result is
            // enumerated, and again on each enumeration.
            return addressList.Select(address => address.ToISettingInformation());
        }

        public static IEnumerable<ISettingInformation> ToISettingInformation(this IEnumerable<UnicastAddressRange> addressList)
        {
            return addressList.Select(address => address.ToISettingInformation());
        }

        public static IEnumerable<ISettingInformation> ToISettingInformation(this IEnumerable<String> nodenameList)
        {
            return nodenameList.Select(nodename => nodename.ToISettingInformation());
        }

        public static IEnumerable<ISettingInformation> ToISettingInformation(this IEnumerable<Schedule> scheduleList)
        {
            return scheduleList.Select(schedule => schedule.ToISettingInformation());
        }
    }
}
