/*
 * Updates the local schema files from a remote server and returns a process exit code. It reads a
 * base URL from app settings (with a built-in default), downloads and parses the update config,
 * and stops if UpdateConfig.IsUpdateRequired reports that the running version must be updated
 * first. Otherwise it takes the file URLs that UpdateConfig reports as mismatched for the local
 * "config" folder, downloads them concurrently, checks each against the config's checksum and
 * writes the ones that pass. Each stage returns a status wrapper instead of throwing, and
 * ExecuteInternalAsync turns those statuses into exit codes through ExitCode.ToExitCode. The only
 * shared state is the thread-local Random used for retry jitter and the settable DelayProvider
 * that every retry wait goes through.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Umbrella.Common.Log;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Deployment;
using Umbrella.Common;
using System.Security.Cryptography;
using System.IO.Compression;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Headers;

namespace Umbrella.Common.UpdateSchema
{
    // Domain-level service for 'updateschema' command.
    public static class UpdateSchemaService
    {
        // Single place to hold a Random used within a thread to avoid global locking.
        private static int _sSeed = Environment.TickCount;
        /// <summary>
        /// Random is not thread-safe, so each thread gets its own instance. Its seed comes from
        /// Interlocked.Increment on a counter that starts at TickCount, so two threads created in
        /// the same tick still get different seeds and different jitter sequences.
        /// </summary>
        private static readonly ThreadLocal<Random> SThreadRandom = new ThreadLocal<Random>(() => new Random(System.Threading.Interlocked.Increment(ref _sSeed)));

        // Injectable delay provider for testability. Default delegates to Task.Delay.
        public static Func<TimeSpan, CancellationToken, Task> DelayProvider { get; set; } = Task.Delay;

        /// <summary>
        /// Returns a value in [0, max), so jitterMs: 100 gives 0 to 99 ms. A max of 0 yields 0, and
        /// a negative max makes Random.Next throw ArgumentOutOfRangeException.
        /// </summary>
        private static int NextJitter(int max)
        {
            // Use the thread-local Random to produce a jitter value
            return SThreadRandom.Value.Next(0, max);
        }

        // Runs the 'updateschema' domain operation using the actual HttpClient implementation.
        // Returns an int exit code representing the result of the operation.
        public static int Execute()
        {
            // Blocks the calling thread until the whole async flow finishes, then returns the same
            // exit code that ExecuteAsync produces.
            return ExecuteAsync().GetAwaiter().GetResult();
        }

        // Async entry point. Default signature uses real HttpClient implementation.
        public static async Task<int> ExecuteAsync(CancellationToken cancellationToken = default)
        {
            // HttpClient.Timeout applies to each request, not to the whole run. The client is
            // disposed only after the awaited call returns, so it outlives every download started
            // below.
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
            return await ExecuteAsync(client, cancellationToken).ConfigureAwait(false);
        }

        // Optional overload that accepts an HttpClient instance, enabling test injection.
        public static async Task<int> ExecuteAsync(HttpClient client, CancellationToken cancellationToken = default)
        {
            // If a client is provided use it; otherwise create a default internal client.
            if (client != null)
            {
                // A caller-supplied client is used as is and never disposed here, so its lifetime
                // stays with the caller.
                return await ExecuteInternalAsync(client, cancellationToken).ConfigureAwait(false);
            }

            // A null client falls back to a private 30-second client that is disposed when this
            // overload returns.
            using var newClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
            return await ExecuteInternalAsync(newClient, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs the stages in a fixed order: config download and parse, version gate, mismatch
        /// detection, then download and write. Any stage that returns Cancelled or Error ends the
        /// run early. A full success returns 0, and a run in which some files failed returns the
        /// FailedPartially code.
        /// </summary>
        private static async Task<int> ExecuteInternalAsync(HttpClient client, CancellationToken cancellationToken = default)
        {
            Console.WriteLine("Start: update-schema");

            // Build the update_config URL from the application's update base URL.
            string updateBaseUrl = System.Configuration.ConfigurationManager.AppSettings["UpdateSchemaBaseUrl"] ?? "https://updates.vendor.example/mass-deployment-tool/";
            var updateConfigUrl = updateBaseUrl.EndsWith("/")
                ? updateBaseUrl + "update_config.txt"
                : updateBaseUrl + "/update_config.txt";

            // Compute base URL by removing the final file name from the update config URL
            string baseUrl = updateConfigUrl;
            // If the URL is not absolute, baseUrl stays the full config URL. It is only written to
            // the trace log.
            if (Uri.TryCreate(updateConfigUrl, UriKind.Absolute, out var uriVal))
            {
                baseUrl = uriVal.GetLeftPart(UriPartial.Authority) + uriVal.AbsolutePath.Substring(0, uriVal.AbsolutePath.LastIndexOf('/') + 1);
            }

            Logger.Inform(LogCategory.Update, "Begin downloading update_config.json");
            Logger.Trace(LogCategory.Update, "update_config.json directory for download: " + baseUrl);

            try
            {
                // Runs before any download, so a folder that cannot be created fails the run
                // through the generic catch below (InternalError) before any network traffic.
                string configDir = EnsureConfigDirectory();

                // 1) Download and parse update_config.json
                var cfgResult = await GetAndParseUpdateConfigAsync(client, updateConfigUrl, cancellationToken).ConfigureAwait(false);
                // Cancellation is tested before the generic failure check so that a cancelled
                // download is not reported as a connection error.
                if (cfgResult.Status == OperationStatus.Cancelled)
                {
                    Console.WriteLine("Result: Aborted - Cancelled");
                    return ExitCode.ToExitCode(CallbackResult.Cancelled);
                }

                // Any non-Ok status lands here, including a config that downloaded but failed to
                // parse, so both show as a server connection error.
                if (cfgResult.Status != OperationStatus.Ok || cfgResult.Value == null)
                {
                    Console.WriteLine("Result: Server connection error");
                    return ExitCode.ToExitCode(CallbackResult.ServerConnectionError);
                }

                var config = cfgResult.Value;

                // 2) Check MDT version: compare only MDT package's MinimumVersion
                if (CheckMdtVersion(config, out var installedVersion, out var minVersion))
                {
                    // Reached when the version check reports the installed version as outdated. No
                    // files are downloaded or written in that case.
                    Console.WriteLine("State: MDT version: OUTDATED");
                    Logger.Error(LogCategory.Update, "MDT version is outdated and must be updated before schema update can proceed.");
                    Console.WriteLine("Update schema failed because the MDT version is outdated.");
                    Console.WriteLine("Please download the new version of MDT.");
                    return ExitCode.ToExitCode(CallbackResult.AppVersionOutdated);
                }
                Console.WriteLine("State: MDT version: OK");
                Logger.Inform(LogCategory.Update, string.Format("MDT version check passed. Current={0}, Minimum={1}", installedVersion, minVersion));

                // 3) Get files which need updating based on checksums
                var mismatchResult = GetMismatchedFilesInfo(config, configDir);
                // Item1 holds the full mismatched URLs and drives the downloads. Item2 holds only
                // the non-empty file names, so the name list can be shorter than the URL count
                // printed below.
                var filesToUpdate = mismatchResult.Item1;
                var filesToUpdateNames = mismatchResult.Item2;

                Console.WriteLine($"State: files to update: {filesToUpdate.Count}");
                Logger.Inform(LogCategory.Update, "Files requiring update: " + string.Join(",", filesToUpdateNames));

                // With an empty URL list this returns Ok with zero attempted and zero updated, so
                // the run ends as "Result: Success".
                var writeResult = await DownloadAndWriteMismatchedFilesAsync(client, filesToUpdate, configDir, config, cancellationToken).ConfigureAwait(false);
                // Partial is not handled as its own case. It falls through to the count-based
                // reporting below, like Ok.
                if (writeResult.Status == DownloadAndWriteResultStatus.Cancelled)
                {
                    Console.WriteLine("Result: Aborted - Cancelled");
                    return ExitCode.ToExitCode(CallbackResult.Cancelled);
                }
                else if (writeResult.Status == DownloadAndWriteResultStatus.Error)
                {
                    Logger.Trace(LogCategory.Update, "Download/write flow error: " + writeResult.ErrorMessage);
                    Console.WriteLine("Result: Aborted - " + (writeResult.ErrorMessage ?? "Internal error"));
                    return ExitCode.ToExitCode(CallbackResult.InternalError);
                }

                var updatedCount = writeResult.UpdatedCount;
                var attemptedCount = writeResult.AttemptedCount;
                // AttemptedCount is the number of mismatched URLs and UpdatedCount is the number
                // of files actually written. With 5 URLs and 3 writes, failedCount is 2, the
                // console reports errors and the FailedPartially code is returned.
                var failedCount = attemptedCount - updatedCount;

                Console.WriteLine(failedCount > 0
                    ? $"Result: Completed with errors - updated {updatedCount}, failed {failedCount} (see log)"
                    : "Result: Success");

                // Log which files could not be updated (if any)
                try
                {
                    // names of files attempted (attempt to map back to original names where possible)
                    var attemptedNames = (writeResult.DownloadedFiles ?? new List<DownloadedFile>())
                                        .Select(df => {
                                            // Uses the same FindOriginalFileName lookup as
                                            // WriteMismatchedFiles, so attempted names match the
                                            // file names of the written paths they are compared
                                            // against.
                                            var orig = config.FindOriginalFileName(df.FileName);
                                            return orig ?? df.FileName;
                                        })
                                        .Select(n => Path.GetFileName(n))
                                        .ToList();

                    // UpdatedFiles holds full output paths, so only the file name is kept for the
                    // comparison.
                    var updatedNames = (writeResult.UpdatedFiles ?? new List<string>())
                                        .Select(p => Path.GetFileName(p))
                                        .ToList();

                    // Except compares case-insensitively and also removes duplicates, so each
                    // failed name appears once in the log.
                    var failedNames = attemptedNames.Except(updatedNames, StringComparer.OrdinalIgnoreCase).ToList();
                    if (failedNames.Count > 0)
                    {
                        Logger.Inform(LogCategory.Update, "Failed files: " + string.Join(",", failedNames));
                    }
                }
                catch { /* ignore logging failures */ }

                Logger.Inform(LogCategory.Update,
                    $"Update completed. Updated: {updatedCount}, Attempted: {attemptedCount}");

                // Returns 0 only when every mismatched URL produced a written file.
                return failedCount > 0 ? ExitCode.ToExitCode(AppLayerResult.FailedPartially) : 0;
            }
            catch (OperationCanceledException)
            {
                // Catches cancellations that escape the status wrappers. One example is a back-off
                // wait cancelled inside a catch block of a download helper, which is not itself
                // guarded by a try.
                Console.WriteLine("Result: Aborted - Cancelled");
                return ExitCode.ToExitCode(CallbackResult.Cancelled);
            }
            catch (Exception ex)
            {
                // Any other unexpected exception, such as a failure to create the config folder,
                // ends the run with its message and the InternalError code.
                Console.WriteLine("Result: Aborted - " + ex.Message);
                return ExitCode.ToExitCode(CallbackResult.InternalError);
            }
        }

        // Local simple result wrappers used by Execute
        private class OperationResult<T>
        {
            /// <summary>
            /// Status decides how the other members are read: Value is set on Ok, and ErrorMessage
            /// is set on Error and Cancelled.
            /// </summary>
            public OperationStatus Status { get; set; }
            public T? Value { get; set; }
            public string? ErrorMessage { get; set; }
        }

        /// <summary>
        /// Cancelled is kept apart from Error so that callers can map it to the Cancelled exit code
        /// instead of a failure code.
        /// </summary>
        private enum OperationStatus
        {
            Ok,
            Error,
            Cancelled
        }

        // Downloads the raw text of an external resource (for example, update_config.json)
        // with basic retry logic for transient errors. On success returns OperationStatus.Ok with the text.
        private static async Task<OperationResult<string>> GetResourceTextAsync(HttpClient client, string resourceUrl, CancellationToken cancellationToken = default)
        {
            // The retry waits grow from this base as 200 ms × 2^attempt plus 0 to 99 ms of jitter,
            // capped at 10 s. Attempt 0 waits about 200 to 299 ms and attempt 1 about 400 to 499
            // ms.
            var baseDelay = TimeSpan.FromMilliseconds(200);
            var maxDelay = TimeSpan.FromSeconds(10);

            // An invalid or non-HTTP URL returns Error right away without sending any request.
            if (!TryCreateHttpUri(resourceUrl))
            {
                return new OperationResult<string> { Status = OperationStatus.Error, ErrorMessage = "Invalid resource URL" };
            }

            int attempt = 0;
            // Allows at most three requests. Only attempts 0 and 1 may wait and retry, and attempt
            // 2 always returns through one of the branches below.
            while (attempt < 3)
            {
                try
                {
                    // The response is disposed at the end of each loop pass, before the next
                    // request is sent.
                    using var resp = await client.GetAsync(resourceUrl, cancellationToken).ConfigureAwait(false);
                    if (resp.IsSuccessStatusCode)
                    {
                        var txt = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                        return new OperationResult<string> { Status = OperationStatus.Ok, Value = txt };
                    }

                    // Transient codes
                    var status = resp.StatusCode;
                    // Treats 408, 429 and every 5xx status as transient. Other failures, such as
                    // 404 or 403, are returned as errors at once.
                    bool transient = status == System.Net.HttpStatusCode.RequestTimeout ||
                                     (int)status == 429 ||
                                     ((int)status >= 500 && (int)status <= 599);

                    if (transient && attempt < 2)
                    {
                        // Uses the server's Retry-After header when present, otherwise exponential
                        // back-off with jitter.
                        var delay = CalculateDelayFromResponse(resp, baseDelay, attempt, jitterMs: 100, maxDelay);
                        Logger.Trace(LogCategory.Update, $"HTTP {status} received for URL: {resourceUrl}. Retrying after {delay} (attempt {attempt + 1}/{3}).");
                        await DelayProvider(delay, cancellationToken).ConfigureAwait(false);
                    }
                    else
                    {
                        Logger.Error(LogCategory.Update, "Failed to download resource. HTTP Status: " + status.ToString());
                        Logger.Trace(LogCategory.Update, "Failed to download resource. URL: " + resourceUrl + ", HTTP Status: " + status.ToString());
                        return new OperationResult<string> { Status = OperationStatus.Error, ErrorMessage = $"HTTP {status}" };
                    }
                }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                {
                    // The filter lets only the caller's own cancellation through as Cancelled.
                    // Other OperationCanceledExceptions fall to the next catch.
                    Logger.Trace(LogCategory.Update, "GetResourceTextAsync cancelled for URL: " + resourceUrl);
                    return new OperationResult<string> { Status = OperationStatus.Cancelled, ErrorMessage = "Cancelled" };
                }
                catch (Exception ex) when ((ex is HttpRequestException || ex is OperationCanceledException) && attempt < 2)
                {
                    // An OperationCanceledException here did not come from the caller's token, for
                    // example one raised by the HttpClient request timeout. It is retried like a
                    // network error.
                    Logger.Trace(LogCategory.Update, $"Transient HTTP error while fetching resource: {resourceUrl}. Attempt {attempt + 1}/{3}. Error: {ex.Message}");
                    // No response exists in this path, so no Retry-After can apply and plain
                    // exponential back-off is used.
                    var delay = CalculateExponentialJitterDelay(attempt, baseDelay, jitterMs: 100, maxDelay);
                    // This wait runs inside a catch block, so if it is cancelled the
                    // OperationCanceledException leaves the method instead of becoming a Cancelled
                    // result.
                    await DelayProvider(delay, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Reached for exception types other than the two above, or for any exception
                    // on the third attempt.
                    Logger.Error(LogCategory.Update, "Exception while fetching resource: " + ex.Message);
                    Logger.Trace(LogCategory.Update, "Exception while fetching resource URL: " + resourceUrl + ". Error: " + ex.ToString());
                    return new OperationResult<string> { Status = OperationStatus.Error, ErrorMessage = ex.Message };
                }

                // The counter only advances after a retry wait, because every other branch has
                // already returned.
                attempt++;
            }

            return new OperationResult<string> { Status = OperationStatus.Error, ErrorMessage = "Failed to fetch resource" };
        }

        private static OperationResult<UpdateConfig?> TryParseUpdateConfig(string text, string resourceUrl)
        {
            try
            {
                // Any exception from FromJson, whether malformed JSON or a failed validation,
                // becomes an Error result. The message is logged here and not passed on to the
                // caller.
                var config = UpdateConfig.FromJson(text, resourceUrl);
                return new OperationResult<UpdateConfig?> { Status = OperationStatus.Ok, Value = config };
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Update, "Failed to parse update_config.json: " + ex.Message);
                Logger.Trace(LogCategory.Update, "Failed to parse update_config.json content from " + resourceUrl + ". Error: " + ex.ToString());
                return new OperationResult<UpdateConfig?> { Status = OperationStatus.Error, ErrorMessage = "Failed to parse update_config.json" };
            }
        }

        // Small composite: get text then try parse, preserving statuses
        private static async Task<OperationResult<UpdateConfig?>> GetAndParseUpdateConfigAsync(HttpClient client, string resourceUrl, CancellationToken cancellationToken = default)
        {
            var textResult = await GetResourceTextAsync(client, resourceUrl, cancellationToken).ConfigureAwait(false);
            if (textResult == null)
            {
                return new OperationResult<UpdateConfig?> { Status = OperationStatus.Error, ErrorMessage = "No response" };
            }

            if (textResult.Status != OperationStatus.Ok)
            {
                // Passes Cancelled through unchanged so that ExecuteInternalAsync can tell it
                // apart from a download failure.
                return new OperationResult<UpdateConfig?> { Status = textResult.Status, ErrorMessage = textResult.ErrorMessage };
            }

            // Value is non-null here because the Ok result from GetResourceTextAsync always
            // carries the response text.
            var parseResult = TryParseUpdateConfig(textResult.Value!, resourceUrl);
            return new OperationResult<UpdateConfig?> { Status = parseResult.Status, Value = parseResult.Value, ErrorMessage = parseResult.ErrorMessage };
        }

        // Check MDT version requirement using the provided UpdateConfig
        // Returns true if update is required (installed is outdated), false otherwise.
        private static bool CheckMdtVersion(UpdateConfig updateConfig, out Version installedVersion, out string minVersion)
        {
            // GetEntryAssembly can be null when the code is hosted by an unmanaged host or some
            // test runners. In that case the version of this assembly is used instead.
            installedVersion = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version ?? System.Reflection.Assembly.GetExecutingAssembly().GetName().Version!;

            var mdt = UpdateConfig.DependencyPackage.Mdt;
            bool outdated = updateConfig.IsUpdateRequired(mdt, installedVersion);

            // The dependency key is the enum name from ToString(). minVersion is only used for the
            // log message, while the outdated decision comes from IsUpdateRequired. "(none)" is
            // shown when the config lists no MDT entry.
            minVersion = updateConfig.Dependencies.TryGetValue(mdt.ToString(), out UpdateConfig.DependencyInfo depInfo)
                ? depInfo.MinimumVersion
                : "(none)";

            return outdated;
        }

        // Determine which config URLs need updating based on local config dir
        // Returns the URLs and their file names
        private static (List<string>, List<string>) GetMismatchedFilesInfo(UpdateConfig updateConfig, string configDir)
        {
            var urls = updateConfig.GetMismatchedFileUrls(configDir);
            // Null or empty names are filtered out of this list only. The URL list is returned
            // unfiltered, so every URL is still downloaded.
            var names = urls.Select(UpdateConfig.GetFileNameFromUrl).Where(n => !string.IsNullOrEmpty(n)).ToList();
            return (urls, names);
        }

        // Download files for mismatch URLs and write them to config directory.
        // Returns counts for updated and attempted files so the caller can decide semantics.
        private static async Task<DownloadAndWriteResult> DownloadAndWriteMismatchedFilesAsync(HttpClient client, List<string> urls, string configDir, UpdateConfig updateConfig, CancellationToken cancellationToken = default)
        {
            // AttemptedCount is fixed at the URL count before any work, so every URL that fails to
            // download, verify or write lowers UpdatedCount relative to it.
            var result = new DownloadAndWriteResult
            {
                DownloadedFiles = new List<DownloadedFile>(),
                UpdatedCount = 0,
                AttemptedCount = urls?.Count ?? 0,
                Status = DownloadAndWriteResultStatus.Ok
            };

            // A null or empty list returns Ok with zero counts. UpdatedFiles stays null in that
            // case, which is why the caller falls back to an empty list.
            if (urls == null || urls.Count == 0)
            {
                return result;
            }

            try
            {
                // Download using the DownloadedFile local container so we preserve content.
                var downloadResult = await DownloadMismatchedFilesAsync(client, urls, cancellationToken).ConfigureAwait(false);
                // The downloaded items are kept even when the status below is not Ok, so the
                // result still shows what arrived.
                result.DownloadedFiles = downloadResult.Value ?? new List<DownloadedFile>();

                if (downloadResult.Status == OperationStatus.Cancelled)
                {
                    result.Status = DownloadAndWriteResultStatus.Cancelled;
                    return result;
                }

                if (downloadResult.Status != OperationStatus.Ok)
                {
                    result.Status = DownloadAndWriteResultStatus.Error;
                    result.ErrorMessage = downloadResult.ErrorMessage;
                    return result;
                }

                // Writing starts only after the whole download batch has finished with Ok, so no
                // file is written when the batch was cancelled or failed.
                var updatedFiles = WriteMismatchedFiles(result.DownloadedFiles, configDir, updateConfig);
                result.UpdatedCount = updatedFiles?.Count ?? 0;
                result.UpdatedFiles = updatedFiles ?? new List<string>();
                // Partial means fewer files were written than there were URLs, whether the
                // shortfall came from download, checksum or write failures.
                result.Status = (result.UpdatedCount == result.AttemptedCount) ? DownloadAndWriteResultStatus.Ok : DownloadAndWriteResultStatus.Partial;
                return result;
            }
            catch (OperationCanceledException)
            {
                // Cancellation and unexpected errors return a fresh result with empty lists, so
                // partial progress is not reported. Only the attempted count is kept.
                return new DownloadAndWriteResult
                {
                    DownloadedFiles = new List<DownloadedFile>(),
                    UpdatedCount = 0,
                    AttemptedCount = result.AttemptedCount,
                    Status = DownloadAndWriteResultStatus.Cancelled
                };
            }
            catch (Exception ex)
            {
                // The full exception goes to the trace log, while only its message is passed back
                // to the caller.
                Logger.Trace(LogCategory.Update, "Unexpected error in DownloadAndWriteMismatchedFilesAsync: " + ex.ToString());
                return new DownloadAndWriteResult
                {
                    DownloadedFiles = new List<DownloadedFile>(),
                    UpdatedCount = 0,
                    AttemptedCount = result.AttemptedCount,
                    Status = DownloadAndWriteResultStatus.Error,
                    ErrorMessage = ex.Message
                };
            }
        }

        // internal enum for the flow result
        private enum DownloadAndWriteResultStatus
        {
            /// <summary>
            /// Ok means every URL was written. Partial is set only by the write path above.
            /// </summary>
            Ok,
            Partial,
            Error,
            Cancelled
        }

        /// <summary>
        /// UpdatedFiles is set only on the write path and stays null on every early return.
        /// Consumers must treat it as possibly null.
        /// </summary>
        private class DownloadAndWriteResult
        {
            public List<DownloadedFile> DownloadedFiles { get; set; }
            public int UpdatedCount { get; set; }
            public int AttemptedCount { get; set; }
            public DownloadAndWriteResultStatus Status { get; set; }
            public string? ErrorMessage { get; set; }
            public List<string> UpdatedFiles { get; set; }
        }

        // Downloaded file payload (content and HTTP status)
        private class DownloadedFile
        {
            /// <summary>
            /// Status is null when no HTTP response was obtained, because the request threw an
            /// exception.
            /// </summary>
            public DownloadedFile(string url, HttpStatusCode? status)
            {
                Url = url;
                Status = status;
            }

            public string Url { get; }
            /// <summary>
            /// The HTTP status code received while downloading this file. May be null when an exception occurred.
            /// </summary>
            public HttpStatusCode? Status { get; }
            /// <summary>
            /// Taken from the URL, or a 32-digit hex GUID when no name can be read from the URL.
            /// </summary>
            public string? FileName { get; set; }
            /// <summary>
            /// Null for any failed download. WriteMismatchedFiles skips items with null or empty
            /// content.
            /// </summary>
            public byte[]? Content { get; set; }
        }

        // Download multiple files with concurrency limit and preserve responses
        private static async Task<OperationResult<List<DownloadedFile>>> DownloadMismatchedFilesAsync(HttpClient client, List<string> urls, CancellationToken cancellationToken = default)
        {
            // ConcurrentBag is used because the download tasks add items concurrently. The order
            // of the resulting list is not guaranteed to follow the URL order.
            var results = new ConcurrentBag<DownloadedFile>();

            if (urls == null || urls.Count == 0)
            {
                return new OperationResult<List<DownloadedFile>> { Status = OperationStatus.Ok, Value = results.ToList() };
            }

            // throttle concurrency
            var semaphore = new SemaphoreSlim(4);
            // The semaphore allows at most four downloads at a time and is disposed in the finally
            // block after all tasks have been awaited.
            try
            {
                var tasks = new List<Task>();
                foreach (var url in urls)
                {
                    // Stops queueing new downloads once cancellation is requested. Tasks that have
                    // already started still run to completion.
                    if (cancellationToken.IsCancellationRequested) break;

                    // The loop waits for a free slot before starting each task, so no more than
                    // four tasks run at once. A cancellation during this wait throws out of the
                    // method, and the caller's catch turns it into Cancelled.
                    await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
                    // A task cancelled through this token before it starts makes Task.WhenAll
                    // throw, which is handled below as Cancelled.
                    tasks.Add(Task.Run(async () =>
                    {
                        try
                        {
                            // GetResourceAsync does its own retries, up to three requests per URL,
                            // while holding this slot.
                            var res = await HttpDownloader.GetResourceAsync(client, url, cancellationToken).ConfigureAwait(false);
                            string fileName = UpdateConfig.GetFileNameFromUrl(url) ?? Guid.NewGuid().ToString("N");

                            if (res == null)
                            {
                                results.Add(new DownloadedFile(url, status: null) { FileName = fileName });
                                return;
                            }

                            // A cancelled download adds nothing to the results. The overall
                            // Cancelled status is decided by the token after WhenAll.
                            if (res.Status == OperationStatus.Cancelled)
                            {
                                // propagate cancellation to outer handler
                                return;
                            }

                            // A failed download is still recorded, with its status but no content,
                            // so it counts as attempted and appears in the failed-file log.
                            if (res.Status != OperationStatus.Ok || res.Value.Item1 == null)
                            {
                                // Item2 is null when the failure was an exception rather than an
                                // HTTP status.
                                Logger.Error(LogCategory.Update, $"Download failed: {fileName}. HTTP {res.Value.Item2}");
                                Logger.Trace(LogCategory.Update, $"Download failed for URL: {url}. HTTP {res.Value.Item2}");
                                results.Add(new DownloadedFile(url, res.Value.Item2) { FileName = fileName });
                                return;
                            }

                            // Only this path sets Content, and only these items can be written
                            // later.
                            var dlFile = new DownloadedFile(url, res.Value.Item2) { FileName = fileName, Content = res.Value.Item1 };
                            results.Add(dlFile);
                        }
                        catch (OperationCanceledException)
                        {
                            // preserve semantics by letting outer handler see cancellation
                            return;
                        }
                        catch (Exception ex)
                        {
                            // Any other exception is recorded as a failed item with a null status,
                            // so one bad URL does not stop the batch.
                            var fileName = UpdateConfig.GetFileNameFromUrl(url) ?? "(unknown)";
                            Logger.Error(LogCategory.Update, "Failed to download file: " + fileName + ". Error: " + ex.Message);
                            Logger.Trace(LogCategory.Update, "Exception while downloading URL: " + url + ". Error: " + ex.Message);
                            results.Add(new DownloadedFile(url, status: null) { FileName = fileName });
                        }
                        finally
                        {
                            // The slot is released whatever the outcome, so the queueing loop can
                            // go on after failures.
                            semaphore.Release();
                        }
                    }, cancellationToken));
                }

                try
                {
                    await Task.WhenAll(tasks).ConfigureAwait(false);
                    // The status depends only on the token. The results gathered so far are
                    // returned either way.
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        return new OperationResult<List<DownloadedFile>> { Status = OperationStatus.Ok, Value = results.ToList() };
                    }
                    else
                    {
                        return new OperationResult<List<DownloadedFile>> { Status = OperationStatus.Cancelled, Value = results.ToList() };
                    }
                }
                catch (OperationCanceledException)
                {
                    // Reached when a task was cancelled before it started, since the task bodies
                    // themselves do not rethrow cancellation.
                    return new OperationResult<List<DownloadedFile>> { Status = OperationStatus.Cancelled, Value = results.ToList() };
                }
                catch (Exception ex)
                {
                    Logger.Trace(LogCategory.Update, "Unexpected error in DownloadMismatchedFilesAsync: " + ex.ToString());
                    // Items gathered before the error are still returned with the Error status.
                    return new OperationResult<List<DownloadedFile>> { Status = OperationStatus.Error, ErrorMessage = ex.Message, Value = results.ToList() };
                }
            }
            finally
            {
                // Runs after WhenAll, or after a cancelled slot wait leaves the loop.
                semaphore.Dispose();
            }
        }

        // Write downloaded DownloadedFile items to config dir, verifying the checksum before each write.
        // Files failing the checksum are skipped so that the remaining files are still processed.
        private static List<string> WriteMismatchedFiles(List<DownloadedFile> downloadedFiles, string configDir, UpdateConfig updateConfig)
        {
            // Returns the full path of each file written. ExecuteInternalAsync compares their file
            // names against the attempted names.
            var savedFiles = new List<string>();
            if (downloadedFiles == null || downloadedFiles.Count == 0) return savedFiles;

            foreach (var item in downloadedFiles)
            {
                try
                {
                    // Zero-length content is treated as a failure even when the HTTP status was a
                    // success.
                    if (item.Content == null || item.Content.Length == 0)
                    {
                        Logger.Error(LogCategory.Update, $"Downloaded empty content: {item.FileName}. HTTP status: {item.Status}");

                        var urlForEmpty = string.IsNullOrEmpty(item.Url) ? "(unknown)" : item.Url;
                        Logger.Trace(LogCategory.Update,
                            $"Empty content for URL: {urlForEmpty}. HTTP status: {item.Status}");
                        continue;
                    }

                    // Determine original name for checksum lookup
                    var originalName = updateConfig.FindOriginalFileName(item.FileName) ?? item.FileName;

                    // Verify checksum (if available) BEFORE writing to local working directory
                    if (updateConfig.Checksums != null && updateConfig.Checksums.TryGetValue(originalName, out var expectedChecksum) && !string.IsNullOrEmpty(expectedChecksum))
                    {
                        // The download name is first mapped to the config's original name, so the
                        // checksum lookup and the output file name both use the config's naming. A
                        // file with no checksum entry skips this block and is written unverified.
                        try
                        {
                            // An unsupported algorithm name in the config makes
                            // ComputeHashHexFromBytes throw NotSupportedException. The catch below
                            // then skips the file.
                            var actualChecksum = ComputeHashHexFromBytes(item.Content, updateConfig.FileIntegrityAlgorithm);
                            // The comparison ignores case, so expected values in uppercase hex
                            // still match the lowercase hex computed here.
                            if (!string.Equals(actualChecksum, expectedChecksum, StringComparison.OrdinalIgnoreCase))
                            {
                                Logger.Error(LogCategory.Update, $"Checksum mismatch for {originalName}. Expected {expectedChecksum}, actual {actualChecksum}. Skipping write.");
                                Logger.Trace(LogCategory.Update,
                                    $"Checksum mismatch for URL: {item.Url}. Expected {expectedChecksum}, actual {actualChecksum}.");
                                continue; // skip writing this item
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(LogCategory.Update, $"Failed to compute checksum for {originalName}: {ex.Message}");
                            Logger.Trace(LogCategory.Update,
                                $"Checksum compute error for URL: {item.Url}. Error: {ex}");
                            continue; // skip on checksum error
                        }
                    }

                    // Any existing file at this path is overwritten.
                    var outPath = Path.Combine(configDir, originalName);

                    // Write file directly to the config dir (working folder) only after checksum passes
                    File.WriteAllBytes(outPath, item.Content);
                    // The path is recorded only after WriteAllBytes returns, so a write failure
                    // leaves the file out of the updated count.
                    savedFiles.Add(outPath);
                    var statusText = item.Status.HasValue ? $" (HTTP {item.Status})" : string.Empty;
                    Logger.Debug(LogCategory.Update, $"Saved file: {originalName}{statusText}");
                }
                catch (Exception ex)
                {
                    // Write errors are caught per item, so the remaining files are still
                    // processed.
                    Logger.Error(LogCategory.Update, $"Failed to write file {item.FileName}: {ex.Message}");
                    var urlForWrite = string.IsNullOrEmpty(item.Url) ? "(unknown)" : item.Url;
                    Logger.Trace(LogCategory.Update,
                        $"Failed to write URL: {urlForWrite}. Error: {ex.Message}");
                }
            }
            return savedFiles;
        }

        /// <summary>
        /// Normalizes the algorithm name, so " SHA256 " becomes "sha256", and defaults to sha256
        /// when the name is null or blank. Returns lowercase hex of 64, 96 or 128 characters for
        /// sha256, sha384 or sha512. Any other name throws NotSupportedException.
        /// </summary>
        private static string ComputeHashHexFromBytes(byte[] data, string algorithm = "sha256")
        {
            if (string.IsNullOrWhiteSpace(algorithm))
            {
                algorithm = "sha256";
            }

            string normalized = algorithm.Trim().ToLowerInvariant();
            HashAlgorithm hashAlgorithm;

            switch (normalized)
            {
                case "sha256":
                    hashAlgorithm = SHA256.Create();
                    break;
                case "sha384":
                    hashAlgorithm = SHA384.Create();
                    break;
                case "sha512":
                    hashAlgorithm = SHA512.Create();
                    break;
                default:
                    throw new NotSupportedException($"Unsupported hash algorithm '{algorithm}'. Supported: sha256, sha384, sha512.");
            }

            // The using block disposes the hash object whichever case created it.
            using (hashAlgorithm)
            {
                var bytes = hashAlgorithm.ComputeHash(data);
                var sb = new System.Text.StringBuilder(bytes.Length * 2);
                // Each byte becomes two lowercase hex digits, so 10 becomes "0a" and 255 becomes
                // "ff".
                foreach (var bb in bytes) sb.Append(bb.ToString("x2"));
                return sb.ToString();
            }
        }

        private static bool TryCreateHttpUri(string resourceUrl)
        {
            if (Uri.TryCreate(resourceUrl, UriKind.Absolute, out Uri? uri))
            {
                if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                {
                    return true;
                }
            }

            Logger.Error(LogCategory.Update, "Invalid or unsupported resource URL scheme.");
            Logger.Trace(LogCategory.Update, "Unsupported resource URL: " + resourceUrl);
            return false;
        }

        /// <summary>
        /// Checks for a Retry-After header before falling back to computed back-off. The
        /// Retry-After path adds no jitter, and every result is capped at maxDelay.
        /// </summary>
        private static TimeSpan CalculateDelayFromResponse(HttpResponseMessage resp, TimeSpan baseDelay, int attempt, int jitterMs, TimeSpan maxDelay)
        {
            // If server provided Retry-After, honor it (with a cap)
            var retryAfter = resp?.Headers?.RetryAfter;
            if (retryAfter != null)
            {
                if (retryAfter.Delta.HasValue)
                {
                    var delta = retryAfter.Delta.Value;
                    // A header of "Retry-After: 120" gives a wait of 10 s, because the cap
                    // applies.
                    return delta > maxDelay ? maxDelay : delta;
                }

                if (retryAfter.Date.HasValue)
                {
                    var date = retryAfter.Date.Value;
                    // A Retry-After date already in the past gives a zero wait, so the retry runs
                    // at once.
                    var wait = date > DateTimeOffset.UtcNow ? date - DateTimeOffset.UtcNow : TimeSpan.Zero;
                    return wait > maxDelay ? maxDelay : wait;
                }
            }

            // Fallback to exponential backoff with jitter and cap
            var raw = TimeSpan.FromMilliseconds(baseDelay.TotalMilliseconds * Math.Pow(2, attempt));
            // With attempt 1, raw is 200 × 2 = 400 ms, and the jitter brings the wait to between
            // 400 and 499 ms.
            int jitter = NextJitter(jitterMs);
            var computed = raw + TimeSpan.FromMilliseconds(jitter);
            return computed > maxDelay ? maxDelay : computed;
        }

        /// <summary>
        /// Computes the same back-off as the fallback above and is used when there is no response
        /// to read Retry-After from.
        /// </summary>
        private static TimeSpan CalculateExponentialJitterDelay(int attempt, TimeSpan baseDelay, int jitterMs, TimeSpan maxDelay)
        {
            var raw = TimeSpan.FromMilliseconds(baseDelay.TotalMilliseconds * Math.Pow(2, attempt));
            int jitter = NextJitter(jitterMs);
            var computed = raw + TimeSpan.FromMilliseconds(jitter);
            return computed > maxDelay ? maxDelay : computed;
        }

        // Ensure the local config directory exists and return its path
        private static string EnsureConfigDirectory()
        {
            // Places the "config" folder next to the entry assembly, or next to this assembly when
            // there is no entry assembly. It uses the current directory only if no directory name
            // can be taken from that location.
            string configDir = Path.Combine(
                Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly()?.Location ?? System.Reflection.Assembly.GetExecutingAssembly().Location) ?? Environment.CurrentDirectory,
                "config");

            try
            {
                if (!Directory.Exists(configDir))
                {
                    Directory.CreateDirectory(configDir);
                }

                // The same path is returned on every run, so all downloads and checksum
                // comparisons work on one folder.
                return configDir;
            }
            catch
            {
                // Fallback to current directory ~ should rarely happen
                configDir = Path.Combine(Environment.CurrentDirectory, "config");
                if (!Directory.Exists(configDir))
                {
                    // Any failure here is not caught and reaches ExecuteInternalAsync, which
                    // reports it as InternalError.
                    Directory.CreateDirectory(configDir);
                }
                return configDir;
            }
        }

        /// <summary>
        /// Holds a byte-level download with the same three-attempt retry pattern as
        /// GetResourceTextAsync. Unlike that method, it treats any exception on the first two
        /// attempts as retryable and always returns a tuple with the HTTP status.
        /// </summary>
        private static class HttpDownloader
        {
            // Download resource and return bytes + HTTP status (does not write to disk)
            public static async Task<OperationResult<(byte[] Content, HttpStatusCode? Status)>> GetResourceAsync(HttpClient client, string url, CancellationToken cancellationToken = default)
            {
                var baseDelay = TimeSpan.FromMilliseconds(200);
                var maxDelay = TimeSpan.FromSeconds(10);

                if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                {
                    Logger.Error(LogCategory.Update, "Invalid or unsupported URL scheme for download.");
                    Logger.Trace(LogCategory.Update, "Unsupported URL scheme: " + url);
                    // Value is always set to a tuple, with null content on failure, so callers can
                    // read Item1 and Item2 without checking Value first.
                    return new OperationResult<(byte[] Content, HttpStatusCode? Status)> { Status = OperationStatus.Error, Value = (null!, null), ErrorMessage = "Invalid URL" };
                }

                int attempt = 0;
                while (attempt < 3)
                {
                    try
                    {
                        using var resp = await client.GetAsync(url, cancellationToken).ConfigureAwait(false);
                        var status = resp.StatusCode;

                        if (resp.IsSuccessStatusCode)
                        {
                            var bytes = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                            // The success status is returned with the bytes and later shown in the
                            // save log message.
                            return new OperationResult<(byte[] Content, HttpStatusCode? Status)> { Status = OperationStatus.Ok, Value = (bytes, status) };
                        }

                        // Transient codes
                        bool transient = status == HttpStatusCode.RequestTimeout ||
                                         (int)status == 429 ||
                                         ((int)status >= 500 && (int)status <= 599);

                        // Uses the same transient set as text downloads: 408, 429 and 5xx retry
                        // twice at most, and any other failure returns at once.
                        if (transient && attempt < 2)
                        {
                            var delay = CalculateDelayFromResponse(resp, baseDelay, attempt, jitterMs: 100, maxDelay);
                            Logger.Trace(LogCategory.Update, $"HTTP {status} received for URL: {url}. Retrying after {delay} (attempt {attempt + 1}/{3}).");
                            await DelayProvider(delay, cancellationToken).ConfigureAwait(false);
                        }
                        else
                        {
                            Logger.Trace(LogCategory.Update, $"HTTP request failed. URL: {url}, Status: {status}");
                            // Keeps the failing status so the caller can log it with the file
                            // name.
                            return new OperationResult<(byte[] Content, HttpStatusCode? Status)> { Status = OperationStatus.Error, Value = (null!, status), ErrorMessage = $"HTTP {status}" };
                        }
                    }
                    catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                    {
                        Logger.Trace(LogCategory.Update, "GetResourceAsync cancelled for URL: " + url);
                        return new OperationResult<(byte[] Content, HttpStatusCode? Status)> { Status = OperationStatus.Cancelled, Value = (null!, null), ErrorMessage = "Cancelled" };
                    }
                    catch (Exception ex) when (attempt < 2)
                    {
                        // Reached for any exception type on attempts 0 and 1, including an
                        // HttpClient timeout that did not come from the caller's token.
                        Logger.Trace(LogCategory.Update, $"Transient error while downloading URL: {url}. Attempt {attempt + 1}/{3}. Error: {ex.Message}");
                        var delay = CalculateExponentialJitterDelay(attempt, baseDelay, jitterMs: 100, maxDelay);
                        // A cancellation of this wait leaves the method as an exception, and the
                        // task's own cancellation catch in DownloadMismatchedFilesAsync handles
                        // it.
                        await DelayProvider(delay, cancellationToken).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(LogCategory.Update, "Exception while downloading resource: " + ex.Message);
                        Logger.Trace(LogCategory.Update, $"Exception while downloading URL: {url}. Exception: {ex}");
                        // On the third attempt any exception ends the download with a null status,
                        // which DownloadMismatchedFilesAsync records as a failed item.
                        return new OperationResult<(byte[] Content, HttpStatusCode? Status)> { Status = OperationStatus.Error, Value = (null!, null), ErrorMessage = ex.Message };
                    }

                    attempt++;
                }

                return new OperationResult<(byte[] Content, HttpStatusCode? Status)> { Status = OperationStatus.Error, Value = (null!, null), ErrorMessage = "Failed to download" };
            }
        }
    }
}
