namespace MassDeploymentTool.ViewModels
{
    /// <summary>
    /// Index into the manufacturer names that <see cref="ManufacturerDefinitionStr"/> gives.
    /// </summary>
    public enum ManufacturerDefinition
    {
        Brother = 0,
        Apple = 1,
    }
}
