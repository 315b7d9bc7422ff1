namespace UmbrellaUIModules.Common.Models;

/// <summary>
/// Holds the application name that message boxes show as their caption; the program sets it once
/// at start.
/// </summary>
public class MessageManager
{
    private static readonly MessageManager Instance = new MessageManager();

    private string appliName = string.Empty;

    private MessageManager()
    {
    }

    public static MessageManager GetInstance() => Instance;

    public string GetAppliName() => appliName;

    public void SetAppliName(string name)
    {
        appliName = name ?? string.Empty;
    }
}
