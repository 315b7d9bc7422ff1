/*
 * A result type for the active-function listing that adds no members of its own.
 */
using Umbrella.Common.Log;
using Umbrella.PF.BusinessLogic.Deploy.Mapply;

namespace SettingCommand
{
    public class MlistActiveFuncResultObject : McommonResultObject
    {

    }
}
