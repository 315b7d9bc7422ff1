using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Deployment;
using Umbrella.Common.UpdateSchema;
using Xunit;

public class UpdateSchemaTimeoutTests
{
    // A server that never answers: only the client's timeout ends each request.
    private class SilentHandler : HttpMessageHandler
    {
        /// <summary>
        /// A public field, so Interlocked can increment it by ref.
        /// </summary>
        public int Requests;
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
        {
            Interlocked.Increment(ref Requests);
            // Waits until the client's Timeout cancels the token, so the return below is never
            // reached.
            await Task.Delay(Timeout.Infinite, token);
            return null;
        }
    }

    [Fact]
    public async Task TimeoutIsRetriedAndEndsAsServerConnectionError()
    {
        var handler = new SilentHandler();
        var delay = UpdateSchemaService.DelayProvider;
        // DelayProvider is static: retries run without waiting here, and finally restores the
        // original for other tests.
        UpdateSchemaService.DelayProvider = (t, c) => Task.CompletedTask;
        try
        {
            // Each attempt ends after 200 ms.
            var exitCode = await UpdateSchemaService.ExecuteAsync(new HttpClient(handler) { Timeout = TimeSpan.FromMilliseconds(200) });
            Assert.Equal(CallbackResult.ServerConnectionError.ToExitCode(), exitCode);
            // Three attempts in all before the run gives up.
            Assert.Equal(3, handler.Requests);
        }
        finally
        {
            UpdateSchemaService.DelayProvider = delay;
        }
    }
}
