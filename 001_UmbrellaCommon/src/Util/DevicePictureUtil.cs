/*
 * Stores and loads per-model device pictures as PNG files named after the model, kept in the img
 * folder under the user folder. Saving, reading and existence checks all build the same path.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Umbrella.Common.Util
{
    public static class DevicePictureUtil
    {
        public static readonly string PicFolder = AppInfo.UserFolder + @"\img\";

        public static bool SaveDevicePictureFromBinary(string modelName, byte[] picBytes)
        {
            var imagepath = PicFolder + modelName + ".png";
            // An existing picture is never overwritten; the call returns false instead.
            if (File.Exists(imagepath))
            {
                return false;
            }
            if (picBytes != null && picBytes.Length != 0)
            {
                // ImageConverter turns the raw bytes into an Image; null or empty input skips this
                // and returns false.
                var image = (Image)new ImageConverter().ConvertFrom(picBytes);
                if (image != null)
                {
                    image.Save(imagepath, ImageFormat.Png);
                    return true;
                }
            }
            return false;
        }

        public static byte[] ConvertDevicePictureToBinary(string modelName)
        {
            try
            {
                var imagepath = PicFolder + modelName + ".png";

                if (File.Exists(imagepath))
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        using (var img = Image.FromFile(imagepath))
                        {
                            // Re-encodes the file as PNG into memory; a missing file or any
                            // failure while loading yields null.
                            img.Save(memoryStream, ImageFormat.Png);
                            return memoryStream.ToArray();
                        }
                    }
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool IsDeviceImageExists(string modelName)
        {
            var imagepath = PicFolder + modelName + ".png";
            return File.Exists(imagepath);
        }
    }
}
