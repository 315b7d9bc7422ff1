using System;
using System.Collections.Generic;
using System.IO;

namespace Umbrella.Common.Util.DeviceList
{
    /// <summary>
    /// Reads a device list exported by the earlier program: its rows, and the labels its columns
    /// carry in each language (DeviceListPro3Header.csv beside the program, one row per column id).
    /// </summary>
    public static class DeviceListPro3Util
    {
        public const string HeaderDataFileName = "DeviceListPro3Header.csv";

        public static List<DeviceListPro3Header> GetDeviceListPro3HeaderData()
        {
            return CsvUtil.GetDeviceListPro3HeaderData(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, HeaderDataFileName));
        }

        public static List<DeviceListPro3> GetDeviceListPro3Data(string path)
        {
            return CsvUtil.GetDeviceListPro3Data(path);
        }
    }
}
