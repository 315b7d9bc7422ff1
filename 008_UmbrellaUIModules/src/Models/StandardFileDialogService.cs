/*
 * Shows file-open, file-save and folder-picker dialogs and returns the chosen path, or null when
 * the user does not confirm. File dialogs get one filter entry built from a display name and the
 * StringValueAttribute text of each ExtType. Their initial folder falls back to the user's
 * documents folder when the given one does not exist. When OpenFile is called with usePublicPath,
 * it falls back to the parent of the public documents folder instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace UmbrellaUIModules.Models;

public class StandardFileDialogService
{
    public string OpenFile(IEnumerable<ExtType> filterExtTypes, string filterName, string initialDirectoryPath = null
        , bool usePublicPath = false)
    {
        var dialog = new OpenFileDialog();
        if (usePublicPath)
        {
            return OpenDialogUsePublicPath(dialog, filterExtTypes, filterName, initialDirectoryPath);
        }

        return OpenDialog(dialog, filterExtTypes, filterName, initialDirectoryPath);
    }

    public string SaveFile(IEnumerable<ExtType> filterExtTypes, string filterName, string initialDirectoryPath = null)
    {
        var dialog = new SaveFileDialog();
        return OpenDialog(dialog, filterExtTypes, filterName, initialDirectoryPath);
    }

    public string OpenDirectory(string initialDirectoryPath = null)
    {
        var dialog = new CommonOpenFileDialog { IsFolderPicker = true, EnsureReadOnly = false, AllowNonFileSystemItems = false };

        // A null or missing folder leaves the dialog at its own default location.
        if (Directory.Exists(initialDirectoryPath))
        {
            dialog.DefaultDirectory = initialDirectoryPath;
            dialog.InitialDirectory = initialDirectoryPath;
        }

        if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
        {
            return dialog.FileName;
        }

        return null;
    }

    private string OpenDialogUsePublicPath(FileDialog dialog, IEnumerable<ExtType> filterExtTypes, string filterName,
        string initialDirectoryPath)
    {
        // Taking the directory name moves one level up, for example from C:\Users\Public\Documents
        // to C:\Users\Public.
        var publicDirPath = Path.GetDirectoryName(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments));
        initialDirectoryPath = Directory.Exists(initialDirectoryPath) ? initialDirectoryPath : publicDirPath;

        dialog.Filter = CreateFilterString(filterExtTypes, filterName);

        // Checked again because the public fallback folder itself may not exist.
        if (Directory.Exists(initialDirectoryPath))
        {
            dialog.InitialDirectory = initialDirectoryPath;
        }

        var res = dialog.ShowDialog();
        // ShowDialog returns a nullable bool; both false and null mean nothing was chosen.
        if (res != true)
        {
            return null;
        }

        return dialog.FileName;
    }

    private string OpenDialog(FileDialog dialog, IEnumerable<ExtType> filterExtTypes, string filterName,
        string initialDirectoryPath)
    {
        initialDirectoryPath = Directory.Exists(initialDirectoryPath)
            ? initialDirectoryPath
            : Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        dialog.Filter = CreateFilterString(filterExtTypes, filterName);
        dialog.InitialDirectory = initialDirectoryPath;

        var res = dialog.ShowDialog();
        if (res != true)
        {
            return null;
        }

        return dialog.FileName;
    }


    internal string CreateFilterString(IEnumerable<ExtType> extTypes, string filterName)
    {
        // For example, ExtType members with strings "csv" and "txt" and the name "Address list"
        // give "Address list|*.csv;*.txt". A member without the attribute gives "*.".
        var extTypeList = extTypes.Select(e => { return $"*.{e.GetString()}"; });
        return $"{filterName}|{string.Join(";", extTypeList)}";
    }
}
