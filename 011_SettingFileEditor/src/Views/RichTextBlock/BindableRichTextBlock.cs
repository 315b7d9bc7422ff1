/*
 * TextBlock whose inlines can be supplied through a dependency property. Whenever InlineCollection
 * receives a new collection, its items replace the block's own Inlines.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SettingFileEditor.Views.RichTextBlock
{
    public class BindableRichTextBlock : TextBlock
    {
        public static readonly DependencyProperty RunChangedProperty =
            DependencyProperty.Register("RunChanged", typeof(bool), typeof(BindableRichTextBlock), new UIPropertyMetadata(true, OnRichTextItemsChanged));

        /// <summary>
        /// Registered as attached and exposed with only a getter, so a collection arrives through
        /// SetValue or a binding, and each new value runs OnRichTextItemsChanged.
        /// </summary>
        public static readonly DependencyProperty InlineCollectionProperty =
            DependencyProperty.RegisterAttached("InlineCollection", typeof(InlineCollection), typeof(BindableRichTextBlock), new UIPropertyMetadata(null, OnRichTextItemsChanged));

        public bool RunChanged
        {
            get { return (bool)GetValue(RunChangedProperty); }
            set { SetValue(RunChangedProperty, value); }
        }

        public InlineCollection InlineCollection
        {
            get { return (InlineCollection)GetValue(InlineCollectionProperty); }
        }

        private static void OnRichTextItemsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var textBlockRich = sender as BindableRichTextBlock;
            var collection = e.NewValue as InlineCollection;
            // A RunChanged value is not a collection; the current inlines stay as they are.
            if (collection == null) { return; }
            // Items are copied into a separate list before Clear, so a collection that is the
            // block's own Inlines is read before it is emptied. Each item is cast with as, so an
            // inline that is not a Run enters the list as null.
            var inlineList = new List<Run>();
            foreach (var run in collection.Select(x => x as Run))
            {
                inlineList.Add(run);
            }
            if (!(textBlockRich is null))
            {
                textBlockRich.Inlines.Clear();
                textBlockRich.Inlines.AddRange(inlineList);
            }
        }
    }
}
