using CommandLine;

namespace Umbrella.Common.Deployment
{
    /// <summary>
    /// Represents the configuration of the Deploy command with REST.
    /// </summary>
    [Verb("mapply", HelpText = "Configures the settings of the specified devices.")]
    public class MapplyCommandOptions : MultiCommonOption, IDeploySubOptions, IApplyCommonOption, IDeployKeyOption
    {
        /// <summary>
        /// CommandLineParser builds the verb's options through this parameterless constructor and
        /// then fills the Option properties, so it must stay public.
        /// </summary>
        public MapplyCommandOptions() : base() { }
        /// <summary>
        /// Converted from ApplyCommandOptions
        /// </summary>
        /// <param name="option"></param>
        public MapplyCommandOptions(ApplyCommandOptions option) : base(option)
        {
            // The base constructor takes the shared options; only the apply-specific ones are
            // copied below. An option added to both classes but left out here keeps its default
            // after conversion.
            SchemaPath = option.SchemaPath;
            PjlTablePath = option.PjlTablePath;
            EnumTablePath = option.EnumTablePath;
            IgnorePjlError = option.IgnorePjlError;
            SkipVerify = option.SkipVerify;
            // DkeyFilePath, DkeyPassword, NoReboot and UseIpv6 carry no Option attribute, so the
            // parser never sets them for mapply. They get values only from this conversion or by
            // direct assignment.
            DkeyFilePath = option.DkeyFilePath;
            DkeyPassword = option.DkeyPassword;
            ForceHttps = option.ForceHttps;

            // CreateFileOnly and OutputDirPath are copied together because the output folder is
            // where files go when only intermediate files are created.
            CreateFileOnly = option.CreateFileOnly;
            OutputDirPath = option.OutputDirPath;
            NoReboot = option.NoReboot;
            UseIpv6 = option.UseIpv6;
        }

        /// <summary>
        /// Specifies whether to only create intermediate files without applying settings to a device. 
        /// </summary>
        [Option("createfileonly", HelpText = "Only create intermediate files.")]
        public bool CreateFileOnly { get; set; }

        /// <summary>
        /// Specifies the path to a folder that saved intermediate files. 
        /// </summary>
        [Option("outputdir", HelpText = "Specifies the path to save intermediate files to.")]
        public string OutputDirPath { get; set; }

        /// <summary>
        /// Specifies whether to use HTTPS communication. 
        /// </summary>
        [Option("forcehttps", HelpText = "Uses the network protocol for HTTPS.")]
        public bool ForceHttps { get; set; }

        /// <summary>
        /// Specifies whether to skip checking that the settings were correctly applied by the command. 
        /// </summary>
        [Option("skipverify", HelpText = "Skip verification after applying settings")]
        public bool SkipVerify { get; set; }

        /// <summary>
        /// Specifies the path to a schema file. 
        /// </summary>
        [Option("schema", HelpText = "Specifies the path to a schema file.")]
        public string SchemaPath { get; set; }

        /// <summary>
        /// Specifies the path to the PJL conversion table file.  
        /// </summary>
        [Option("pjltable", HelpText = "Specifies the path to an external PJL conversion table file.")]
        public string PjlTablePath { get; set; }

        /// <summary>
        /// Specifies the path to the enum replacement table. 
        /// </summary>
        [Option("enumtable", HelpText = "Specifies the path to an external Enum conversion table file.")]
        public string EnumTablePath { get; set; }

        /// <summary>
        /// Specifies whether to ignore a PJL conversion error.
        /// </summary>
        [Option("ignorepjlerror", HelpText = "Executes the command even if the settings file contains items that cannot be converted to PJL.")]
        public bool IgnorePjlError { get; set; }
        /// <summary>
        /// Specifies the password for the .dkey file.
        /// </summary>
        public string DkeyPassword { get; set; }
        /// <summary>
        /// Specifies the path to the .dkey file.
        /// </summary>
        public string DkeyFilePath { get; set; }
        /// <summary>
        /// Specifies whether to restart the device
        /// </summary>
        public bool NoReboot { get; set; }
        /// <summary>
        /// Specifies whether to use IPv6 communication.
        /// </summary>
        public bool UseIpv6 { get; set; }
    }
}
