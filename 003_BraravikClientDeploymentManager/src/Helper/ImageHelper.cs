/*
 * Turns a path inside the running WPF application's resources into a pack URI string, raw bytes or
 * a Base64 string. The Base64 form is built from the byte loader, so both fail the same way when
 * the resource is absent.
 */
using System;
using System.IO;
using System.Windows;

namespace Braravik.Client.DeploymentManager.Helper
{
    public static class ImageHelper
    {
        public static byte[] LoadImageBytes(string relativePath)
        {
            // A null result from GetResourceStream becomes a FileNotFoundException that carries
            // the relative path.
            var uri = new Uri($"pack://application:,,,/{relativePath}", UriKind.Absolute);
            var resourceStream = Application.GetResourceStream(uri);
            if (resourceStream == null) throw new FileNotFoundException("Resource not found", relativePath);

            using (var ms = new MemoryStream())
            {
                resourceStream.Stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        public static string LoadImageBase64(string relativePath)
        {
            byte[] bytes = LoadImageBytes(relativePath);
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Builds the same pack URI as the loader but does not check that the resource exists.
        /// </summary>
        public static string GetFullUri(string relativePath)
        {
            return $"pack://application:,,,/{relativePath}";
        }
    }
}
