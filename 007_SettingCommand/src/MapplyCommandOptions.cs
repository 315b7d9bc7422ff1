namespace SettingCommand
{
    using System;

    using CommandLine;

    /// <summary>
    /// This is the multi-device form of apply. ApplyCommandOptions converts into it through its
    /// implicit operator.
    /// </summary>
    [Verb("mapply", HelpText = "Configures the settings of the specified devices.")]
    public class MapplyCommandOptions : MultiCommonOption, IDeploySubOptions, IApplyCommonOption, IDeployKeyOption
    {
        public MapplyCommandOptions() { }

        /// <summary>
        /// Only the deploy key fields are copied in addition to what the base constructor copies.
        /// Every apply-specific switch keeps its default value.
        /// </summary>
        public MapplyCommandOptions(ApplyCommandOptions option)
            : base(option)
        {
            this.DkeyFilePath = option.DkeyFilePath;
            this.DkeyPassword = option.DkeyPassword;
        }

        /// <summary>
        /// Gets or sets a value indicating whether you should create the settings file without deploying to the device.
        /// </summary>
        [Option("createfileonly", HelpText = "Only create intermediate files.")]
        public bool CreateFileOnly { get; set; }

        /// <summary>
        /// Gets or sets the path to save intermediate files to.
        /// </summary>
        [Option("outputdir", HelpText = "Specifies the path to save intermediate files to.")]
        public string OutputDirPath { get; set; }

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
        /// The --dkeypassword and --dkeyfile options are declared on IDeployKeyOption, not on these
        /// properties.
        /// </summary>
        public string DkeyPassword { get; set; }

        public string DkeyFilePath { get; set; }
    }
}
