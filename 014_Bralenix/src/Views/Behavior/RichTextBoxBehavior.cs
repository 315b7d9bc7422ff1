/*
 * Loads an RTF file into a RichTextBox when the box is loaded. Attaching hooks the Loaded event
 * and detaching unhooks it. The handler reads the file named by the bindable Filepath property
 * into a new FlowDocument, which then replaces the box's document.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.Xaml.Behaviors;

namespace Bralenix.Views.Behavior
{
    public class RichTextboxBehavior : Behavior<RichTextBox>
    {
        public static readonly DependencyProperty FilepathProperty =
            DependencyProperty.Register("Filepath", typeof(string), typeof(RichTextboxBehavior));

        public string Filepath
        {
            get { return (string)GetValue(FilepathProperty); }
            set { SetValue(FilepathProperty, value); }
        }
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += AssociatedObject_Loaded;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.Loaded -= AssociatedObject_Loaded;
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            // A missing file, or a null or empty path, leaves the current document in place.
            if (!File.Exists(Filepath))
            {
                return;
            }

            try
            {
                using (var ms = new MemoryStream())
                {
                    // TextRange.Load needs a stream, so the file text is written back into memory
                    // through a writer with the default UTF-8 encoding.
                    var sr = new StreamWriter(ms);
                    sr.Write(File.ReadAllText(Filepath));
                    sr.Flush();
                    // Rewinding is needed because after the writes the stream sits at its end, and
                    // Load would find nothing to read.
                    ms.Position = 0;

                    var flowDocument = new FlowDocument();
                    var range = new TextRange(flowDocument.ContentStart, flowDocument.ContentEnd);
                    range.Load(ms, DataFormats.Rtf);
                    // The document is only swapped after a successful load, so any exception
                    // leaves the old content.
                    this.AssociatedObject.Document = flowDocument;
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
