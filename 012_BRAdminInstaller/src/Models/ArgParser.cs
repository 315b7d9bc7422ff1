using System;
using System.Linq;
using Umbrella.Common.Util;

namespace BRAdmin.Installer.Models
{
    /// <summary>
    /// The installer's command line: modes (--checkini PATH, --pre PATH, --passive) and options
    /// (--import FOLDER, --datapath PATH, --lang LANG, --ini PATH, --discover, --nogui). A value is
    /// the argument that follows its option.
    /// </summary>
    public class ArgParser
    {
        private readonly string[] _args;

        public ArgParser(string[] args)
        {
            _args = args ?? Array.Empty<string>();
        }

        public bool IsNoGui => IsEnable("--nogui");

        public bool IsDiscover => IsEnable("--discover");

        public string DataPath => GetValue("--datapath") ?? AppInfo.DefaultDataPath;

        public string SetLang => GetValue("--lang");

        public string SpecifiedIniPath => GetValue("--ini");

        public bool IsEnable(string option)
        {
            return _args.Any(a => string.Equals(a, option, StringComparison.OrdinalIgnoreCase));
        }

        public string GetValue(string option)
        {
            var index = Array.FindIndex(_args, a => string.Equals(a, option, StringComparison.OrdinalIgnoreCase));
            return index >= 0 && index + 1 < _args.Length ? _args[index + 1] : null;
        }
    }
}
