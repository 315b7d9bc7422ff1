/*
 * Declares an empty public class with no members or behaviour.
 */
namespace MassDeploymentTool.Models
{
    public class SettingEditorManger
    {
    }
}
