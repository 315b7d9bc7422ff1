namespace SettingCommand
{
    using CommandLine;

    using Umbrella.Common.Data.Devices;
    using Umbrella.Common.Util;
    using Umbrella.PF.Core;
    using Umbrella.PF.Util.Deploy;

    /// <summary>
    /// Represents command line arguments of set subcommand.
    /// </summary>
    [Verb("apply", HelpText = "Configures the settings of the specified device.")]
    public class ApplyCommandOptions : DeviceIdentificationAndMultiAndFileOption, IApplyCommonOption, IDeploySubOptions
    {
        /// <summary>
        /// Gets or sets a value indicating whether to skip validation of the input file.
        /// </summary>
        [Option("skipvalidate", HelpText = "Skip validation of input file", SetName = "DeviceIdentification")]
        public bool SkipValidate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to verify after applying settings to the device.
        /// </summary>
        [Option("skipverify", HelpText = "Skip verification after applying settings")]
        public bool SkipVerify { get; set; }

        /// <summary>
        /// Gets or sets schema path.
        /// </summary>
        [Option("schema", HelpText = "Specifies the path to a schema file.")]
        public string SchemaPath { get; set; }

        /// <summary>
        /// Gets or sets PJL file path.
        /// </summary>
        [Option("pjltable", HelpText = "Specifies the path to an external PJL conversion table file.")]
        public string PjlTablePath { get; set; }

        /// <summary>
        /// Gets or sets Enum file path.
        /// </summary>
        [Option("enumtable", HelpText = "Specifies the path to an external Enum conversion table file.")]
        public string EnumTablePath { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether apply with PJL is mandated.
        /// </summary>
        [Option("forcepjl", HelpText = "Uses the PJL conversion mode (Default: false).")]
        public bool Forcepjl { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether apply with Json or Dpk is mandated.
        /// </summary>
        [Option("forcenative", HelpText = "Uses the native (JSON/DPK/EDPK) conversion mode (Default: false).")]
        public bool ForceNative { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether ignore error.
        /// </summary>
        [Option("ignorepjlerror", HelpText = "Executes the command even if the settings file contains items that cannot be converted to PJL.")]
        public bool IgnorePjlError { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether forcing https is required when application data transfer.
        /// </summary>
        [Option("forcehttps", HelpText = "Uses the network protocol for HTTPS.")]
        public bool ForceHttps { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether you should establish the connection from the pre-Win10 host to the target device.
        /// </summary>
        [Option("legacyconnection", HelpText = "Establishes the legacy connection to target device (Default: false).")]
        public bool LegacyConnection { get; set; }

        /// <summary>
        /// Gets or sets the setting file path.
        /// </summary>
        [Option("file", HelpText = "Specifies the path to the settings file.", SetName = "DeviceIdentification")]
        public override string FilePath { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether you should create the settings file without deploying to the device.
        /// </summary>
        [Option("createfileonly", HelpText = "Only create intermediate files.", SetName = "ProfileSpecify")]
        public bool CreateFileOnly { get; set; }

        /// <summary>
        /// Gets or sets the settings file destination path.
        /// </summary>
        [Option("outputdir", HelpText = "Specifies the path to save intermediate files to.", SetName = "ProfileSpecify")]
        public string OutputDirPath { get; set; }

        /// <summary>
        /// Makes MapplyCommandOptions from ApplyCommandOptions.
        /// </summary>
        public static implicit operator MapplyCommandOptions(ApplyCommandOptions option)
        {
            // Only the profile, result, delimiter, log, network and community values are copied
            // here, plus the deploy key fields. Switches such as ForceHttps, SkipVerify, Forcepjl
            // and the table paths are left at their defaults on the new object, so callers that
            // need them must copy them across separately.
            var result = new MapplyCommandOptions(option);
            return result;
        }

        /// <summary>
        /// Converts ApplyCommandOptions to MapplyCommandOptions.
        /// </summary>
        public MapplyCommandOptions ToMapplyCommandOptions()
        {
            // The cast calls the implicit operator above, so this returns a new
            // MapplyCommandOptions on every call rather than a view of this instance.
            return (MapplyCommandOptions)this;
        }
    }
}
