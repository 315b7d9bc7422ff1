/*
 * Defines an attached ImageSource property that lets any element carry an image for styles and
 * templates to bind to. It binds two-way by default and starts as null.
 */
using System;
using System.Security.Cryptography;
using System.Windows;

namespace UmbrellaUIModules.Common.Behavior
{
    /// <summary>
    /// ビヘイビア|任意のイメージを格納するプロパティ
    /// </summary>
    public static class ImageProperty
    {
        public static System.Windows.Media.ImageSource GetImageSource(DependencyObject obj)
        {
            return (System.Windows.Media.ImageSource)obj.GetValue(ImageSourceProperty);
        }

        /// <summary>
        /// Writes the same ImageSourceProperty as SetImageSource, under a different name.
        /// </summary>
        public static void SetDisplayBadge(DependencyObject obj, System.Windows.Media.ImageSource value)
        {
            obj.SetValue(ImageSourceProperty, value);
        }

        public static void SetImageSource(DependencyObject obj, System.Windows.Media.ImageSource value)
        {
            obj.SetValue(ImageSourceProperty, value);
        }

        /// <summary>
        /// The registered name comes from nameof: "GetImageSource" with "GetI" replaced by "I"
        /// gives "ImageSource".
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty
            = DependencyProperty.RegisterAttached(nameof(GetImageSource).ToString().Replace("GetI", "I"),
                typeof(System.Windows.Media.ImageSource), typeof(ImageProperty),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
    }
}
