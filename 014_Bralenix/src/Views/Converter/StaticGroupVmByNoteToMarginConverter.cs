/*
 * Turns a static group view model's note level into a left indent, so deeper levels appear nested
 * under their parents.
 */
namespace Bralenix.Views.Converter
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    using Bralenix.ViewModels.ContentVMs;

    public class StaticGroupVmByNoteToMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a StaticGroupBaseVm, including null, gets a zero margin rather
            // than an error.
            var vm = value as StaticGroupBaseVm;
            if (vm == null)
            {
                return new System.Windows.Thickness(0, 0, 0, 0);
            }

            System.Windows.Thickness margin;
            // Each level adds 20 units of left margin: level two gets 20, level three gets 40, and
            // level one or any other type stays at 0. Top, right and bottom are always 0.
            switch (vm.NoteType)
            {
                case StaticGroupSubNoteType.Two:
                    // note 2 レベル
                    margin = new System.Windows.Thickness(20d, 0, 0, 0);
                    break;
                case StaticGroupSubNoteType.Three:
                    // note 3 レベル
                    margin = new System.Windows.Thickness(40d, 0, 0, 0);
                    break;
                default:
                    // note 1 レベルもしくは不明なタイプは 0
                    margin = new System.Windows.Thickness(0, 0, 0, 0);
                    break;
            }

            return margin;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
