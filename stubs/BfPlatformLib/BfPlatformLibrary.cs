// Plain stand-in for the maker's BfPlatformLib.BfPlatformLibrary (IBfPlatformLib from 017).
// The real library uploads usage logs to the maker's analytics server, which can't be had here:
// this one writes the NAME=VALUE log lines to a local file while permitted and uploads nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BfLogger;

namespace BfPlatformLib
{
    public class BfPlatformLibrary : IBfPlatformLib
    {
        private string _logBaseDir;
        private bool _isPermitted;

        public void Initialize(string clientId, int rotateLines, int remainingHours, string appId, string appVersion, string logVersion, string serverBaseUrl, string logBaseDir)
        {
            _logBaseDir = logBaseDir;
        }

        public void SetPermission(bool isPermitted)
        {
            _isPermitted = isPermitted;
        }

        public Task WriteLog(Dictionary<string, string> log, string logDir)
        {
            if (_isPermitted)
            {
                var dir = logDir ?? _logBaseDir;
                Directory.CreateDirectory(dir);
                File.AppendAllLines(Path.Combine(dir, "bflog.txt"),
                    new[] { DateTimeOffset.Now.ToString("o") + "\t" + string.Join("\t", log.Select(x => x.Key + "=" + x.Value)) });
            }
            return Task.CompletedTask;
        }

        public Task ForceUpload()
        {
            return Task.CompletedTask;
        }

        public void SetProxy(object webProxy)
        {
        }

        public void SetDeviceValue(string deviceName = "", string deviceSerialNo = "")
        {
        }

        public void SetUserValue(string appLaunchMode = "normal", string appUserStatus = "--------", string deviceName = "", string deviceSerialNo = "")
        {
        }
    }
}
