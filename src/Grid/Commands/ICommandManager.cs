using System;
using System.Collections.Generic;

namespace Grid.Commands
{
  /// <summary>
  /// Manages the lifetime of commands: queuing, cancelling by command or id, and completion
  /// notification.
  /// </summary>
  public interface ICommandManager
  {
    /// <summary>
    /// Отменяет переданную команду, или команду с идентификатором.
    /// Отсоединяет обработчик от событий.
    /// </summary>
    void CancelCommand(int id);
    /// <summary>
    /// Same effect as the overload by id, but for a command object that is already at hand.
    /// </summary>
    void CancelCommand(IObjectCommand command);
    /// <summary>
    /// Запускает команду.
    /// </summary>
    bool PushCommand(IObjectCommand command);
    /// <summary>
    /// Selects the commands of one user filtered by command type.
    /// </summary>
    IEnumerable<IObjectCommand> GetCommands(string userId, IEnumerable<CommandType> types);
    /// <summary>
    /// Событие уведомляющее о завершении команды.
    /// </summary>
    event EventHandler<CommandCompletedEventArgs> CommandCompleted;
  }
}
