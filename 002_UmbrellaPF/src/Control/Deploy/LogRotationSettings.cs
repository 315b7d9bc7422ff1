
/*
 * Holds log rotation limits, defaulting to 20 MB per file and five backups.
 */
namespace Umbrella.PF.Control.Deploy
{
  public class LogRotationSettings
  {
    public int MaximumFileSizeMB { get; set; } = 20;

    public int MaxBackupCount { get; set; } = 5;
  }
}
