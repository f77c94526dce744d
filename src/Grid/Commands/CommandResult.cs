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
    Processing,

    // Other names of the same results; the sandbox's ocr* codes use the values 0..5 too.
    Success = Successed,
    Ok = Successed,
    Complete = Successed,
    CompletedOk = Successed,
    CORRECT = Successed,
    Error = Failed,
    CompletedWithError = Failed,
    cmdrExecutionError = Failed,
    Cancelled = Canceled,
    Abort = Canceled,
    CommandQueued = Queued,
    InProgress = Processing,

    /// <summary>
    /// The device did not answer in time; a scan may still carry a partial result.
    /// </summary>
    Timeout = 6,
    /// <summary>
    /// Completed, with a warning.
    /// </summary>
    WARNING = 7,
    /// <summary>
    /// Mixed results of several commands, none of them a success, cancel or failure.
    /// </summary>
    Exist = 8
  }
}
