/*
 * Splits a command into two interfaces: a read-only view of its id, data, result, state text,
 * period and progress, with two events, and a separate interface with setters for those values and
 * a Complete step.
 */
using System;

namespace Grid.Commands
{
  public interface IObjectCommand
  {
    int Id { get; }
    IObjectBase Object { get; }
    IObjectBase CommandData { get; }
    CommandResult Result { get; }
    IObjectBase ResultData { get; }
    string State { get; }
    CommandType Type { get; }
    int Period { get; }
    double Progress { get; }

    event EventHandler<ObjectCommandStateChangedEventArgs> StateChanged;
    event EventHandler<ObjectCommandCompleteEventArgs> Completed;
  }

  public interface IObjectCommandInternals
  {
    void SetId(int id);
    void SetResult(CommandResult result);
    void SetState(string state);
    void SetPeriod(int period);
    void SetProgress(double progress);
    void SetState(CommandResult result, string state, double progress);
    void Complete();
  }
}
