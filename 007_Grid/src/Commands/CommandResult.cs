using System;

namespace Grid.Commands
{
  /// <summary>
  /// Результат выполнения команды
  /// </summary>
  [Serializable]
  public enum CommandResult
  {
    /// <summary>
    /// Serializable with implicit values 0..5, so reordering changes the meaning of stored results;
    /// Successed is the default value 0.
    /// </summary>
    Successed,
    Failed,
    Canceled,
    Unsupported,
    Queued,
    Processing
  }
}
