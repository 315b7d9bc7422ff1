// The view models name the dialogs' file types without importing UIModules' namespace.
global using ExtType = UmbrellaUIModules.Models.ExtType;
using System.Collections.Generic;

namespace MassDeploymentTool.Models
{
    /// <summary>
    /// The file and folder dialogs as the view models call them: UIModules' dialogs behind static
    /// calls. Each answers the chosen path, or null when cancelled.
    /// </summary>
    public static class StandardFileDialogService
    {
        public static string OpenFile(IEnumerable<ExtType> filterExtTypes, string filterName, string initialDirectoryPath = null)
            => new UmbrellaUIModules.Models.StandardFileDialogService().OpenFile(filterExtTypes, filterName, initialDirectoryPath);

        public static string SaveFile(IEnumerable<ExtType> filterExtTypes, string filterName, string initialDirectoryPath = null)
            => new UmbrellaUIModules.Models.StandardFileDialogService().SaveFile(filterExtTypes, filterName, initialDirectoryPath);

        public static string OpenDirectory(string initialDirectoryPath = null)
            => new UmbrellaUIModules.Models.StandardFileDialogService().OpenDirectory(initialDirectoryPath);
    }
}
