/*
 * Tracks, for one device in a mobile poll, the state of five tasks (power profile, day profile,
 * month profile, events log, time sync) together with an exclusion status and an error count. Each
 * task setter compares the aggregated State before and after its write and raises TaskStateChanged
 * only when that aggregate moves, so task changes that leave State as it was raise nothing.
 * Setting Excluded away from None raises TaskExcluded. ObjectTaskStateExtentions adds a second
 * aggregation over the same five values, AggregatedState, whose rules differ from State.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Grid.DataMiner.Mobile
{
    public class ObjectTasksState
    {
        public IObjectBase TaskObject;
        public double TaskProgress;

        /// <summary>
        /// Only the device is set; the five tasks start as NeedToRun and Excluded as None, their
        /// zero values.
        /// </summary>
        public ObjectTasksState(IObjectBase agent)
        {
            TaskObject = agent;
        }

        /// <summary>
        /// TaskExcluded fires only on the move from None to another status, and before the new
        /// value is stored, so handlers still read None; a change between two non-None statuses
        /// raises nothing, while going back to None and out again raises it once more. The event
        /// passes null as its arguments.
        /// </summary>
        public ExcludeStatus Excluded 
        {
            get
            {
                return _excluded;
            }
            set
            {
                if (_excluded == ExcludeStatus.None && value != ExcludeStatus.None && TaskExcluded != null)
                    TaskExcluded(this, null);
                _excluded = value;
            }
        }
        
        /// <summary>
        /// Holds the ObjectTasksState itself rather than a copy, so handlers read the task values
        /// current when they run.
        /// </summary>
        public class TaskStateChangedArgs : EventArgs
        {
            public TaskStateChangedArgs(ObjectTasksState objectTasks)
            {
                ObjectTasks = objectTasks;
            }

            public ObjectTasksState ObjectTasks { get; private set; }
        }
        
        [Serializable]
        [DataContract]
        public enum ExcludeStatus
        {
            [EnumMember]
            [Description("Не исключён из опроса")]
            None = 0,
            [EnumMember]
            [Description("Исключён пользователем")]
            ExcludedByUser,
            [EnumMember]
            [Description("Исключён т.к. команда выполнилась с ошибкой")]
            ExcludedByError,
            [EnumMember]
            [Description("Исключён по причине превышения порога ошибок")]
            ExcludedByErrorCounter,
            [EnumMember]
            [Description("Исключён по причине отсутствия в дереве ZigBee")]
            ExcludedByBlankTree,

            // The same values under the names 005 uses.
            Ignored = ExcludedByUser,
            TimerOut = ExcludedByError,
            Error = ExcludedByErrorCounter,
            Disconnected = ExcludedByBlankTree
        }

        #region Private fields

        /// <summary>
        /// Состояния запроса профиля мощности
        /// </summary>
        private TaskState _profileQuery;
        /// <summary>
        /// Состояния запроса дневного профиля мощности
        /// </summary>
        private TaskState _dayProfileQuery;
        /// <summary>
        /// Состояния запроса для месячного профиля
        /// </summary>
        private TaskState _monthProfileQuery;
        /// <summary>
        /// Состояния запроса журнала событий
        /// </summary>
        private TaskState _eventsQuery;
        /// <summary>
        /// Состояние синхронизации времени прибора
        /// </summary>
        private TaskState _timeSynchronization;

        #endregion

        #region History fields

        /// <summary>
        /// Конечное устройство кэшируется даже если опрос завершится неудачей, поэтому важно знать конечный статус
        /// </summary>
        private ExcludeStatus _excluded;
        /// <summary>
        /// Количество произошедших ошибок опроса
        /// </summary>
        public int ErrorCount;
        #endregion

        /// <summary>
        /// Флаг какое-либо задание на устройстве было изменён
        /// </summary>
        public event EventHandler<TaskStateChangedArgs> TaskStateChanged;
        /// <summary>
        /// Устройство было исключено из процесса опроса
        /// </summary>
        public event EventHandler TaskExcluded;

        /// <summary>
        /// Состояния запроса профиля мощности
        /// </summary>
        public TaskState ProfileQuery
        {
            get { return _profileQuery; }
            set
            {
                // The aggregate is read before the write so it can be compared after it; with all
                // five tasks NeedToRun, setting this to Running moves State to Running and raises
                // TaskStateChanged, but another task then set to Running leaves State at Running
                // and raises nothing.
                var oldState = State;
                _profileQuery = value;
                if (oldState != State && TaskStateChanged != null)
                {
                    TaskStateChanged(this, new TaskStateChangedArgs(this));
                }
            }
        }
        /// <summary>
        /// Состояния запроса дневного профиля мощности
        /// </summary>
        public TaskState DayProfileQuery
        {
            get { return _dayProfileQuery; }
            set
            {
                var oldState = State;
                _dayProfileQuery = value;
                if (oldState != State && TaskStateChanged != null)
                {
                    TaskStateChanged(this, new TaskStateChangedArgs(this));
                }
            }
        }
        /// <summary>
        /// Состояния запроса для месячного профиля
        /// </summary>
        public TaskState MonthProfileQuery
        {
            get { return _monthProfileQuery; }
            set
            {
                var oldState = State;
                _monthProfileQuery = value;
                if (oldState != State && TaskStateChanged != null)
                {
                    TaskStateChanged(this, new TaskStateChangedArgs(this));
                }
            }
        }
        /// <summary>
        /// Состояния запроса журнала событий
        /// </summary>
        public TaskState EventsQuery
        {
            get { return _eventsQuery; }
            set
            {
                var oldState = State;
                _eventsQuery = value;
                if (oldState != State && TaskStateChanged != null)
                {
                    TaskStateChanged(this, new TaskStateChangedArgs(this));
                }
            }
        }

        /// <summary>
        /// Состояние синхронизации времени прибора
        /// </summary>
        public TaskState TimeSynchronization
        {
            get { return _timeSynchronization; }
            set
            {
                var oldState = State;
                _timeSynchronization = value;
                if (oldState != State && TaskStateChanged != null)
                {
                    TaskStateChanged(this, new TaskStateChangedArgs(this));
                }
            }
        }

        /// <summary>
        /// Checks run in a fixed order: five equal values return that value; otherwise any Failed
        /// wins, then any Running, then a mix of only Completed and Disabled gives Completed, and
        /// any remaining mix contains NeedToRun and gives NeedToRun. Example: Completed, Disabled,
        /// Completed, NeedToRun, Completed has no Failed or Running but holds NeedToRun, so State
        /// is NeedToRun.
        /// </summary>
        public TaskState State
        {
            get
            {
                var states = new List<TaskState>
                {
                    _profileQuery,
                    _dayProfileQuery,
                    _monthProfileQuery,
                    _eventsQuery,
                    _timeSynchronization
                };
                // A new object has all five at NeedToRun and takes this branch; all five Disabled
                // return Disabled here too.
                if (states.Distinct().Count() == 1)
                    return states.Distinct().Single();
                if (states.Contains(TaskState.Failed))
                    return TaskState.Failed;
                if (states.Contains(TaskState.Running))
                    return TaskState.Running;
                if (!states.Contains(TaskState.NeedToRun) && !states.Contains(TaskState.Running))
                    return TaskState.Completed;
                if (states.Contains(TaskState.NeedToRun))
                    return TaskState.NeedToRun;
                return TaskState.Disabled;
            }
        }
        /// <summary>
        /// A new list is built on each read, in the same order as State and TaskStates, so changing
        /// it never touches the fields.
        /// </summary>
        public IEnumerable<TaskState> StatesArray {
            get
            {
                return new List<TaskState>
                {
                    _profileQuery,
                    _dayProfileQuery,
                    _monthProfileQuery,
                    _eventsQuery,
                    _timeSynchronization
                };
            }
        }

        
    }

    public static class ObjectTaskStateExtentions
    {
        /// <summary>
        /// Checks Failed, then Running, then whether every task that isn't Disabled is Completed;
        /// when all five are Disabled the filtered sequence is empty, All returns true, and the
        /// result is Completed, whereas State gives Disabled for that case.
        /// </summary>
        public static TaskState AggregatedState(this ObjectTasksState state)
        {
            var states = state.TaskStates();
            if (states.Any(s => s == TaskState.Failed))
            {
                return TaskState.Failed;
            }
            if (states.Any(s => s == TaskState.Running))
            {
                return TaskState.Running;
            }
            if (states.Where(s => s != TaskState.Disabled).All(s => s == TaskState.Completed))
            {
                return TaskState.Completed;
            }
            // Any other mix returns ProfileQuery's value: NeedToRun, Completed, Disabled,
            // Completed, Completed gives NeedToRun.
            return states.First();
        }

        public static IEnumerable<TaskState> TaskStates(this ObjectTasksState state)
        {
            // The order matches StatesArray, and the fallback in AggregatedState relies on
            // ProfileQuery coming first.
            return new[] { state.ProfileQuery, state.DayProfileQuery, state.MonthProfileQuery, state.EventsQuery, state.TimeSynchronization };
        }
    }
}
