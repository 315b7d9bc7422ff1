/*
 * Builds a fully loaded BitmapImage from a bound URI string and returns null for a null or empty
 * value; converting back is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Bralenix.Views.Converter
{
    /// <summary>
    /// URIから読み込み済みの画像を生成する
    /// </summary>
    public class UriToCachedImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // バインド値が null になることはないはずですが、、、一応
            if (value == null || string.IsNullOrEmpty(value.ToString()))
            {
                return null;
            }

            // Uriを利用して新しいBitmapImageを作成し、デフォルトのキャッシュ方法(OnDemand)を
            // OnLoadに変更したBitmapImageを形成して返す。
            var bi = new BitmapImage();
            bi.BeginInit();
            // OnLoad reads and caches the whole image during EndInit instead of deferring it, so
            // the image no longer needs its source once it has loaded.
            bi.CacheOption = BitmapCacheOption.OnLoad;
            // The value's string form must be an absolute URI, or the Uri constructor throws.
            bi.UriSource = new Uri(value.ToString());
            bi.EndInit();
            return bi;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
