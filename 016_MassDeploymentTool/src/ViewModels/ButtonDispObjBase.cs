/*
 * Base for button display objects: a name and an icon path that only subclasses can set.
 */
namespace MassDeploymentTool.ViewModels;

public abstract class ButtonDispObjBase
{
    public string Name { get; protected set;}
    public string IconPath { get; protected set; }
}
