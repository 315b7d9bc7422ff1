/*
 * Finds a file in a directory by exact, case-sensitive name, returning the first match from
 * GetFiles or null when none matches.
 */
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.IO;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.IO
{
    internal static class Extensions
    {
		public static IBrFileInfo GetFile(this IBrDirectoryInfo dir, string filename)
		{
			foreach (IBrFileInfo file in dir.GetFiles())
			{
				if (file.GetFileName().Equals(filename))
				{
					return file;
				}
			}

			return null;
		}
    }
}
