using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;

namespace MassDeploymentTool.Models.LanguageTest.Modes
{
    /// <summary>
    /// Gives one mode, named by its class name, a device operation for the language test.
    /// </summary>
    internal interface IModeLanguageTestHelper
    {
        string ModeName { get; }

        Func<Action<UmbrellaCallbackResult>, IEnumerable<DeviceData>, Task> CreateTestFunc();
    }
}
