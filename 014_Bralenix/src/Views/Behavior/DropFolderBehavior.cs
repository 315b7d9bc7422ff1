/*
 * Fills a TextBox with the path of a folder dropped onto it; it mirrors the file drop behavior
 * with the directory test reversed.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Xaml.Behaviors;


namespace Bralenix.Views.Behavior
{
    public class DropFolderBehavior : Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.AllowDrop = true;
            AssociatedObject.PreviewDrop += AssociatedObject_Drop;
            AssociatedObject.PreviewDragOver += AssociatedObject_DragOver;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.PreviewDrop -= AssociatedObject_Drop;
            AssociatedObject.PreviewDragOver -= AssociatedObject_DragOver;
        }

        private void AssociatedObject_DragOver(object sender, DragEventArgs e)
        {
            // Every drag over the box is shown as allowed and marked handled; a file is rejected
            // only on drop.
            e.Effects = DragDropEffects.All;
            e.Handled = true;
        }

        private void AssociatedObject_Drop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                return;
            }
            var filePaths = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (filePaths == null || filePaths.Length == 0)
            {
                return;
            }

            var dropFilePath = new FileInfo(filePaths[0]);
            // A first path that is not a folder is ignored without marking the event handled; for
            // example, dropping a folder followed by a file still fills in the folder.
            if ((dropFilePath.Attributes & FileAttributes.Directory) != FileAttributes.Directory)
            {
                return;
            }
            AssociatedObject.Text = filePaths[0];
            e.Handled = true;
        }
    }
}
