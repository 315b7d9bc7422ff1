using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using Umbrella.Common.Util;
namespace Umbrella.Common.UpdateSchema
{
    public class UpdateConfig
    {
        /// <summary>
        /// A flexible dictionary of external component dependencies (e.g., "mdt", "pro4").
        /// </summary>
        public Dictionary<string, DependencyInfo> Dependencies { get; } =
            new Dictionary<string, DependencyInfo>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Contains the resolved absolute path or URL for the configuration directory.
        /// </summary>
        public string ConfigurationPath { get; private set; }

        /// <summary>
        /// The hashing algorithm used for file integrity checks (e.g., "SHA256").
        /// </summary>
        public string FileIntegrityAlgorithm { get; private set; }

        /// <summary>
        /// A dictionary mapping relative file paths to their expected checksums.
        /// </summary>
        public Dictionary<string, string> Checksums { get; } = new Dictionary<string, string>();

        #region Public methods

        /// <summary>
        /// Gets a list of fully-qualified file URLs for files that are missing from the config directory or whose checksums do not match.
        /// </summary>
        public List<string> GetMismatchedFileUrls(string configDir)
        {
            // Each manifest entry is reported at most once, whether missing, mismatched or
            // unreadable.
            var result = new List<string>();
            foreach (var kvp in Checksums)
            {
                string fileName = kvp.Key;
                // A null checksum becomes empty, so an existing file with that entry is always
                // listed, since a computed hash is never empty.
                string expectedChecksum = (kvp.Value ?? string.Empty).ToLowerInvariant();
                string localPath = Path.Combine(configDir, fileName);

                // A missing file is listed without hashing; the download URL is built from the
                // manifest name, not the local path.
                if (!File.Exists(localPath))
                {
                    result.Add(GetFileUrl(fileName));
                    continue;
                }

                try
                {
                    // FileIntegrityAlgorithm comes straight from the manifest and may be null.
                    string actualChecksum = FileUtil.ComputeHashHex(localPath, this.FileIntegrityAlgorithm);
                    if (!string.Equals(actualChecksum, expectedChecksum, StringComparison.OrdinalIgnoreCase))
                    {
                        result.Add(GetFileUrl(fileName));
                    }
                }
                catch
                {
                    // Any hashing failure, such as a locked file or an unknown algorithm, is
                    // treated as a mismatch so the file is fetched again.
                    result.Add(GetFileUrl(fileName));
                }
            }
            return result;
        }

        /// <summary>
        /// Throws ArgumentException on null or empty content and FormatException on malformed JSON;
        /// every section is optional and missing sections leave defaults.
        /// </summary>
        public static UpdateConfig FromJson(string content, string baseUrl)
        {
            if (string.IsNullOrEmpty(content))
            {
                throw new ArgumentException("content is null or empty", nameof(content));
            }

            JToken root;
            try
            {
                root = JToken.Parse(content);
            }
            catch (Exception ex)
            {
                throw new FormatException("Invalid JSON content.", ex);
            }

            var config = new UpdateConfig();

            // --- Parse Dependencies (Future-Proof) ---
            if (root.SelectToken("dependencies") is JObject depsObject)
            {
                foreach (var prop in depsObject.Properties())
                {
                    var dependency = new DependencyInfo
                    {
                        MinimumVersion = prop.Value.SelectToken("minimum_version")?.ToString()
                    };
                    // Keys are case-insensitive, so "MDT" and "mdt" name the same entry and the
                    // later one wins.
                    config.Dependencies[prop.Name] = dependency;
                }
            }

            // --- Parse Configuration Path (New Schema) ---
            string configPath = root.SelectToken("paths.configuration")?.ToString();
            if (!string.IsNullOrEmpty(configPath))
            {
                if (Uri.TryCreate(configPath, UriKind.Absolute, out var absolute))
                {
                    config.ConfigurationPath = absolute.ToString();
                }
                else
                {
                    if (Uri.TryCreate(baseUrl, UriKind.Absolute, out var baseUri))
                    {
                        var combined = new Uri(baseUri, configPath);
                        config.ConfigurationPath = combined.ToString();
                    }
                    else
                    {
                        config.ConfigurationPath = Path.GetFullPath(configPath);
                    }
                }
            }

            config.FileIntegrityAlgorithm = root.SelectToken("file_integrity.algorithm")?.ToString();
            if (root.SelectToken("file_integrity.checksums") is JObject checksumsObject)
            {
                foreach (var prop in checksumsObject.Properties())
                {
                    // Checksum keys are case-sensitive, unlike Dependencies; duplicates keep the
                    // last value.
                    config.Checksums[prop.Name] = prop.Value.ToString();
                }
            }

            return config;
        }

        /// <summary>
        /// Extracts the file name from a file URL or web URL.
        /// </summary>
        /// <param name="url">File URL or web URL to extract the file name from.</param>
        /// <returns>File name extracted from the URL.</returns>
        public static string GetFileNameFromUrl(string url)
        {
            // Returns empty on null, empty or unparsable input rather than throwing.
            if (string.IsNullOrEmpty(url)) return string.Empty;
            
            try
            {
                // Try to parse as URI first
                if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
                {
                    // LocalPath excludes query strings and decodes the path
                    return Path.GetFileName(uri.LocalPath);
                }
                
                // Fallback: treat as a simple file path
                return Path.GetFileName(url);
            }
            catch
            {
                // If anything fails, return empty string
                return string.Empty;
            }
        }

        /// <summary>
        /// With no ConfigurationPath the bare file name is returned, so callers can receive a
        /// relative name instead of a URL. Any extension other than .txt is swapped to .txt before
        /// joining.
        /// </summary>
        public string GetFileUrl(string fileName)
        {
            var baseUrl = this.ConfigurationPath;
            if (string.IsNullOrEmpty(baseUrl)) return fileName;

            // Convert local file name back to web file name for URL generation
            var webFileName = ConvertLocalFileNameToWeb(fileName);

            if (Uri.TryCreate(baseUrl, UriKind.Absolute, out var parsed))
            {
                try
                {
                    if (parsed.IsFile)
                    {
                        string localPath = parsed.LocalPath;

                        // Join using Uri semantics so we don't accidentally
                        // embed OS-specific percent-encodings into the provided base URI.
                        try
                        {
                            // A file URI that names an existing directory is used directly;
                            // otherwise the last segment is taken as a file and its parent
                            // directory is used.
                            string localDir = Directory.Exists(localPath)
                                ? localPath
                                : Path.GetDirectoryName(localPath);

                            if (!string.IsNullOrEmpty(localDir))
                            {
                                // Ensure a trailing separator so Uri(baseUri, relative) appends rather than replacing
                                if (!localDir.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                                {
                                    // Without the trailing separator, Uri resolution would replace
                                    // the last folder name instead of appending to it: "C:\cfg" +
                                    // "a.txt" would give "C:\a.txt".
                                    localDir = localDir + Path.DirectorySeparatorChar;
                                }

                                var baseFileUri = new Uri(localDir); // now represents a directory for relative resolution
                                var combined = new Uri(baseFileUri, webFileName);

                                // The inner try falls through to the simple join below on failure,
                                // and the outer catch returns the bare file name.
                                return combined.ToString();
                            }
                        }
                        catch
                        {
                            // If anything goes wrong, fallback to simple join below
                        }

                        // Fallback - let Uri resolve relative reference against parsed base
                        return new Uri(parsed, webFileName).ToString();
                    }
                    else
                    {
                        // Ensure the base has a trailing slash so Uri resolution appends the fileName instead
                        // of replacing the last path segment when the base path points to a directory.
                        if (!baseUrl.EndsWith("/", StringComparison.Ordinal))
                        {
                            // If the path contains a file name (e.g. light.txt) we still want to treat it as a directory base.
                            baseUrl = baseUrl + "/";
                            // re-parse with trailing slash
                            parsed = new Uri(baseUrl);
                        }

                        var combined = new Uri(parsed, webFileName);
                        return combined.ToString();
                    }
                }
                catch
                {
                    return fileName; // Fallback
                }
            }
            else
            {
                try
                {
                    // Not parseable as an absolute URI, so the base is treated as a local path and
                    // converted to a file URI.
                    return new Uri(Path.GetFullPath(Path.Combine(baseUrl, webFileName))).ToString();
                }
                catch
                {
                    return fileName;
                }
            }
        }

        /// <summary>
        /// Converts a local file name to web file name by replacing non-.txt extensions with .txt
        /// </summary>
        /// <param name="localFileName">Local file name</param>
        /// <returns>Web file name with .txt extension</returns>
        public static string ConvertLocalFileNameToWeb(string localFileName)
        {
            // Only the final extension changes: "data.tar.gz" becomes "data.tar.txt"; names
            // without a dot pass through unchanged.
            if (string.IsNullOrEmpty(localFileName)) return localFileName;
            
            // If the file already has .txt extension, return as-is
            if (localFileName.EndsWith(".txt", StringComparison.OrdinalIgnoreCase))
                return localFileName;
            
            string extension = Path.GetExtension(localFileName);
            
            // If there's an extension, replace it with .txt
            if (!string.IsNullOrEmpty(extension))
            {
                return localFileName.Substring(0, localFileName.Length - extension.Length) + ".txt";
            }
            
            // If no extension found, return as-is
            return localFileName;
        }

        /// <summary>
        /// Finds the original file name in checksums dictionary that corresponds to the web file name.
        /// Handles the case where web servers serve .bin files as .txt files.
        /// </summary>
        /// <param name="webFileName">File name from web server (typically .txt)</param>
        /// <returns>Original file name from checksums dictionary, or null if not found</returns>
        public string FindOriginalFileName(string webFileName)
        {
            // This is the inverse of ConvertLocalFileNameToWeb. When several keys share a base
            // name, such as "a.bin" and "a.dat", the first one found in dictionary order wins.
            if (string.IsNullOrEmpty(webFileName)) return null;
            
            // First try exact match
            if (this.Checksums.ContainsKey(webFileName))
                return webFileName;
            
            // If web file is .txt, look for corresponding file with another extension
            if (webFileName.EndsWith(".txt", StringComparison.OrdinalIgnoreCase))
            {
                // The exact-match check above is case-sensitive, but this fallback compares base
                // names case-insensitively.
                string baseName = webFileName.Substring(0, webFileName.Length - 4); // Remove .txt
                
                foreach (string key in this.Checksums.Keys)
                {
                    string keyBaseName = Path.GetFileNameWithoutExtension(key);
                    if (string.Equals(baseName, keyBaseName, StringComparison.OrdinalIgnoreCase))
                    {
                        return key;
                    }
                }
            }
            
            return null;
        }

        #endregion

        #region Version comparison helpers
        /// <summary>
        /// Used to drop a prerelease or build suffix: "1.2.3-beta" or "1.2.3+x" becomes "1.2.3".
        /// </summary>
        private static readonly char[] VersionSeparator = new[] { '-', '+' };

        /// <summary>
        /// Represents a single dependency parsed from the update config. Strongly typed access
        /// is still provided via <see cref="DependencyPackage"/> for convenience.
        /// </summary>
        public class DependencyInfo
        {
            public string MinimumVersion { get; set; }
        }

        /// <summary>
        /// Strongly-typed enum of known dependency packages. This provides convenient access
        /// to commonly-used packages while keeping the underlying storage flexible.
        /// </summary>
        public enum DependencyPackage
        {
            Mdt,
            Pro4
        }

        /// <summary>
        /// Determines whether the installed version of a dependency is less than the required minimum.
        /// </summary>
        /// <param name="package">Dependency package to check.</param>
        /// <param name="installedVersion">Version of the installed package (e.g., from Assembly, File, or Registry).</param>
        /// <returns>True if an update is required; false if the installed version meets or exceeds the minimum.</returns>
        public bool IsUpdateRequired(DependencyPackage package, Version installedVersion, bool includeRevision = false)
        {
            // The lookup key is the enum name ("Mdt", "Pro4"), which matches manifest keys like
            // "mdt" because Dependencies ignores case.
            string key = package.ToString();
            if (!Dependencies.TryGetValue(key, out var dep) || string.IsNullOrEmpty(dep.MinimumVersion))
            {
                // Unspecified requirement implies no update is required.
                return false;
            }

            // --- Robust version parsing ---
            // Treat null version as 0.0.0 (missing version = very outdated = needs update)
            Version installed = installedVersion ?? new Version(0, 0, 0);

            // An unparseable minimum becomes 0.0.0, which every installed version meets, so a bad
            // manifest never forces an update.
            Version required;
            // Attempt to parse the minimum version directly.
            // The Version class gracefully handles 2, 3, or 4-component versions.
            if (!Version.TryParse(dep.MinimumVersion, out required))
            {
                // If parsing fails (e.g., due to a suffix like "1.0.0-beta1"),
                // fall back to stripping the suffix.
                var parts = (dep.MinimumVersion ?? string.Empty)
                    .Split(VersionSeparator, 2);

                if (!Version.TryParse(parts.Length > 0 ? parts[0] : string.Empty, out required))
                {
                    // Final fallback: If the version is invalid from the source,
                    // assume no update is required to avoid forcing a download.
                    required = new Version(0, 0, 0);
                }
            }

            // Version.CompareTo treats an unset component as lower than 0, so "1.2" is less than
            // "1.2.0" in this path.
            if (includeRevision)
            {
                // Full version comparison (Major.Minor.Build.Revision)
                return installed.CompareTo(required) < 0;
            }

            // --- Robust component comparison (ignoring Revision) ---
            int installedMajor = installed.Major;
            int installedMinor = installed.Minor;
            int installedBuild = (installed.Build >= 0) ? installed.Build : 0;

            int requiredMajor = required.Major;
            int requiredMinor = required.Minor;
            int requiredBuild = (required.Build >= 0) ? required.Build : 0;

            if (installedMajor != requiredMajor)
            {
                return installedMajor < requiredMajor;
            }

            if (installedMinor != requiredMinor)
            {
                return installedMinor < requiredMinor;
            }
            
            // Build comparison
            if (installedBuild != requiredBuild)
            {
                return installedBuild < requiredBuild;
            }

            return false; // Versions are equal, no update required.
        }
        #endregion
    }
}
