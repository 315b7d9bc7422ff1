/*
 * Serializable settings holding two profile lists; each list starts empty rather than null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Umbrella.Common.Data.ConfigurationControl;

namespace Bralenix.Models.Settings
{
    [Serializable]
    public class ApplicationSettings
    {
        public List<ConfigurationSectionDeviceLogProfile> ProfileInfoList { get; set; } = [];
        public List<ConfigurationSectionDeviceStatusProfile> SectionDeviceStatusEmailProfile { get; set; } = [];

    }
}
