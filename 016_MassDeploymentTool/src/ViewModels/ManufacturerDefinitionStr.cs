/*
 * Maps a ManufacturerDefinition to a name by its integer value; values outside 0–1 throw
 * IndexOutOfRangeException.
 */
namespace MassDeploymentTool.ViewModels;

public static class ManufacturerDefinitionStr
{
    public static string ObtainString(
        this ManufacturerDefinition value)
    {
        var manufacturerNames = new[] { "Brother", "Apple Inc." };
        return manufacturerNames[(int)value];
    }
}
