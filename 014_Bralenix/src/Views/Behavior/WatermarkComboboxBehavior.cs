using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Microsoft.Xaml.Behaviors;

namespace Bralenix.Views.Behavior
{
    /// <summary>
    /// Shows a placeholder text over a ComboBox while nothing is selected, and re-checks this when
    /// the control loads and on every selection change.
    /// </summary>
    internal class WatermarkComboboxBehavior : Behavior<ComboBox>
    {
        public class WaterMarkAdorner : Adorner
        {
            private readonly string _text;
            private readonly double _fontSize;
            private readonly string _fontFamily;
            private readonly Brush _foreground;

            public WaterMarkAdorner(UIElement element, string text, double fontsize, string font, Brush foreground) : base(element)
            {
                // Hit testing is off so that clicks pass through the placeholder to the combo box
                // underneath.
                IsHitTestVisible = false;
                Opacity = 0.6;
                _text = text;
                _fontSize = fontsize;
                _fontFamily = font;
                _foreground = foreground;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                base.OnRender(drawingContext);

                var text = new FormattedText(
                    _text,
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    new Typeface(_fontFamily),
                    _fontSize,
                    _foreground,
                    VisualTreeHelper.GetDpi(this).PixelsPerDip);

                // The text is drawn 3 pixels in from the top-left corner of the adorned control.
                drawingContext.DrawText(text, new Point(3, 3));
            }
        }

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(nameof(Text), typeof(string), typeof(WatermarkComboboxBehavior),
                new PropertyMetadata("Watermark"));

        public static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.Register(nameof(FontSize), typeof(double), typeof(WatermarkComboboxBehavior),
                new PropertyMetadata(12.0));

        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.Register(nameof(Foreground), typeof(Brush), typeof(WatermarkComboboxBehavior),
                new PropertyMetadata(Brushes.Black));

        public static readonly DependencyProperty FontFamilyProperty =
            DependencyProperty.Register(nameof(FontFamily), typeof(string), typeof(WatermarkComboboxBehavior),
                new PropertyMetadata("Segoe UI"));
        private WaterMarkAdorner _adorner;

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        public double FontSize
        {
            get
            {
                return (double)GetValue(FontSizeProperty);
            }
            set
            {
                SetValue(FontSizeProperty, value);
            }
        }

        public Brush Foreground
        {
            get
            {
                return (Brush)GetValue(ForegroundProperty);
            }
            set
            {
                SetValue(ForegroundProperty, value);
            }
        }

        public string FontFamily
        {
            get
            {
                return (string)GetValue(FontFamilyProperty);
            }
            set
            {
                SetValue(FontFamilyProperty, value);
            }
        }

        protected override void OnAttached()
        {
            // The adorner copies Text, FontSize, FontFamily and Foreground once, here, so values
            // changed after attaching do not reach the drawn text.
            _adorner = new WaterMarkAdorner(AssociatedObject, Text, FontSize, FontFamily, Foreground);

            AssociatedObject.IsEditable = false;
            // The adorner layer can be missing before the control is loaded, so the check also
            // runs on Loaded and not only on selection changes.
            AssociatedObject.Loaded += OnLoaded;
            AssociatedObject.SelectionChanged += OnSelectionChanged;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= OnLoaded;
            AssociatedObject.SelectionChanged -= OnSelectionChanged;
            base.OnDetaching();
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RenewWaterMark();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            RenewWaterMark();
        }

        private void RenewWaterMark()
        {
            // Any exception from adding or removing is swallowed, so a failed call leaves the
            // placeholder as it was.
            try
            {
                // An index of -1 means no item is selected, which is the only case that shows the
                // placeholder.
                if (AssociatedObject.SelectedIndex == -1)
                {
                    // GetAdornerLayer returns null when no layer is found, and then nothing is
                    // added.
                    AdornerLayer.GetAdornerLayer(AssociatedObject)?.Add(_adorner);
                }
                else
                {
                    AdornerLayer.GetAdornerLayer(AssociatedObject)?.Remove(_adorner);
                }
            }
            catch { }
        }
    }
}
