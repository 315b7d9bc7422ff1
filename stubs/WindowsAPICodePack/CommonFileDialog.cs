// Stand-in for WindowsAPICodePack-Shell's common file dialogs (the package is not served): the
// properties the suite sets are handed to the WPF open/save dialogs and, for folders, to the
// Windows Forms folder browser.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
    }

    public class CommonFileDialogFilter
    {
        public CommonFileDialogFilter(string rawDisplayName, string extensionList)
        {
            DisplayName = rawDisplayName;
            Extensions = extensionList.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(e => e.Trim().TrimStart('*', '.')).Where(e => e.Length > 0).ToArray();
        }

        public string DisplayName { get; }

        public string[] Extensions { get; }

        /// <summary>"name|*.a;*.b", the filter syntax of the WPF dialogs.</summary>
        internal string ToFilterString() =>
            $"{DisplayName}|{string.Join(";", Extensions.Select(e => e == "*" ? "*.*" : "*." + e))}";
    }

    public class CommonFileDialogFilterCollection : Collection<CommonFileDialogFilter>
    {
    }

    public abstract class CommonFileDialog : IDisposable
    {
        public string Title { get; set; }

        public string InitialDirectory { get; set; }

        public string DefaultDirectory { get; set; }

        public string DefaultFileName { get; set; }

        public string DefaultExtension { get; set; }

        public bool AlwaysAppendDefaultExtension { get; set; }

        public bool RestoreDirectory { get; set; }

        public bool EnsureReadOnly { get; set; }

        public bool AllowNonFileSystemItems { get; set; }

        public CommonFileDialogFilterCollection Filters { get; } = new CommonFileDialogFilterCollection();

        public string FileName { get; protected set; }

        public CommonFileDialogResult ShowDialog() => ShowDialog(null);

        public CommonFileDialogResult ShowDialog(Window ownerWindow)
        {
            var path = Show(ownerWindow, StartDirectory());
            if (path == null) return CommonFileDialogResult.Cancel;
            FileName = path;
            return CommonFileDialogResult.Ok;
        }

        /// <summary>Shows the dialog; returns the chosen path, or null when cancelled.</summary>
        protected abstract string Show(Window ownerWindow, string startDirectory);

        protected void Configure(Microsoft.Win32.FileDialog dialog, string startDirectory)
        {
            dialog.Title = Title ?? string.Empty;
            dialog.InitialDirectory = startDirectory ?? string.Empty;
            dialog.FileName = DefaultFileName ?? string.Empty;
            dialog.DefaultExt = DefaultExtension ?? string.Empty;
            dialog.AddExtension = AlwaysAppendDefaultExtension || !string.IsNullOrEmpty(DefaultExtension);
            dialog.RestoreDirectory = RestoreDirectory;
            dialog.Filter = string.Join("|", Filters.Select(f => f.ToFilterString()));
        }

        protected static string ShowFileDialog(Microsoft.Win32.FileDialog dialog, Window ownerWindow) =>
            (ownerWindow == null ? dialog.ShowDialog() : dialog.ShowDialog(ownerWindow)) == true ? dialog.FileName : null;

        private string StartDirectory()
        {
            if (Directory.Exists(InitialDirectory)) return InitialDirectory;
            return Directory.Exists(DefaultDirectory) ? DefaultDirectory : null;
        }

        /// <summary>
        /// Releases nothing here; the package frees its native dialog on Dispose.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class CommonOpenFileDialog : CommonFileDialog
    {
        public bool IsFolderPicker { get; set; }

        public bool Multiselect { get; set; }

        protected override string Show(Window ownerWindow, string startDirectory)
        {
            if (IsFolderPicker)
            {
                // The folder browser opens without ownerWindow as its parent, and Multiselect and
                // AllowNonFileSystemItems are ignored; the package parents every dialog to the
                // given window.
                using (var folderDialog = new System.Windows.Forms.FolderBrowserDialog
                {
                    Description = Title ?? string.Empty,
                    SelectedPath = startDirectory ?? string.Empty,
                })
                {
                    return folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? folderDialog.SelectedPath : null;
                }
            }

            var dialog = new Microsoft.Win32.OpenFileDialog { Multiselect = Multiselect, ReadOnlyChecked = EnsureReadOnly };
            Configure(dialog, startDirectory);
            return ShowFileDialog(dialog, ownerWindow);
        }
    }

    public class CommonSaveFileDialog : CommonFileDialog
    {
        public bool OverwritePrompt { get; set; }

        protected override string Show(Window ownerWindow, string startDirectory)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog { OverwritePrompt = OverwritePrompt };
            Configure(dialog, startDirectory);
            return ShowFileDialog(dialog, ownerWindow);
        }
    }
}
