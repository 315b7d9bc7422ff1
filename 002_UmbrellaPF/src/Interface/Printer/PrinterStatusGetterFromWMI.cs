/*
 * Reports online state by querying WMI Win32_Printer for a matching name and reading its
 * WorkOffline property.
 */
using System;
using System.Management;

namespace Umbrella.PF.Interface.Printer
{
    public class PrinterStatusGetterFromWMI : IPrinterStatusGetter
    {
        /// <summary>
        /// プリンタはオンラインか。
        /// </summary>
        /// <returns>オンラインであることを表すブール。</returns>
        public bool IsOnline(string printerName)
        {
            // The pattern has a leading % only, so any printer whose name ends with the given text
            // matches; a null name escapes to null, which interpolates as empty and leaves a
            // pattern that matches every printer.
            using (var searcher =
                new ManagementObjectSearcher($"SELECT * from Win32_Printer WHERE Name LIKE '%{EscapeForWqlLike(printerName)}'"))
            using (var objects = searcher.Get())
            {
                // Only the first result is read: WorkOffline false means online, an unreadable
                // property counts as online, and no result returns false.
                foreach (var queryObj in objects)
                {
                    try
                    {
                        return !(bool)queryObj.GetPropertyValue("WorkOffline");
                    }
                    catch
                    {
                        return true;
                    }
                    finally
                    {
                        queryObj.Dispose();
                    }
                }
            }

            return false;
        }

        private static string EscapeForWqlLike(string value)
        {
            if (value == null)
            {
                return null;
            }

            return value.Replace("\\", "\\\\")
                        .Replace("'", "\\'")
                        .Replace("[", "[[]")
                        .Replace("%", "[%]")
                        .Replace("_", "[_]");
        }
    }
}
