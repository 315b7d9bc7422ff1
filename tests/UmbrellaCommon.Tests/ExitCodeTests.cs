using Umbrella.Common.Data.Result;
using Umbrella.Common.Deployment;
using Xunit;

public class ExitCodeTests
{
    [Fact]
    public void CommandResultsMapToExitCodes()
    {
        Assert.Equal(0, AppLayerResult.Success.ToExitCode());
        // Both result types map success to exit code 0.
        Assert.Equal(70001, AppLayerResult.EulaAgreeRequired.ToExitCode());
        Assert.Equal(0, CallbackResult.Success.ToExitCode());
    }
}
