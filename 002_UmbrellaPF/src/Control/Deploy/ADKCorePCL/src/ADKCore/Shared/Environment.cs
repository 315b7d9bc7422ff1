using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.serio;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared
{
    /// <summary>Creates the controls that talk to a device's web API.</summary>
    public class Environment
    {
        /// <summary>
        /// One shared instance is created when the type is first used.
        /// </summary>
        public static Environment Current { get; } = new Environment();

        /// <summary>
        /// Each call returns a new control. Nothing is cached or shared between the controls it
        /// makes.
        /// </summary>
        public IBrNewPhoenixControl CreateNewPhoenixControl(IBrSerioControlConfig config)
        {
            return new BrNewPhoenixControl(config);
        }

        public IBrPhoenixControl CreatePhoenixControl(string nodeName, string ua)
        {
            return new BrPhoenixControlImpl(nodeName, ua);
        }
    }
}
