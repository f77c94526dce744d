/*
 * Runs a mobile poll of meter agents found under channels that have a Statistics child, keeping
 * one ObjectTasksState per agent with separate parts for the half-hour, day and month profiles,
 * the event log and time sync. StartPoll or AddToQueryPlan builds the tasks and marks as Completed
 * any part whose data is already stored. Each processed net map enters through PollOnlineMeters,
 * which switches agent activity on or off by presence and dispatches downloads for pending parts.
 * EventReaded, ProfileReaded and TimeSynced write the results back, and the miner's state and
 * statistics are recomputed from the tasks together with the devices that are currently online.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid.DataMiner.Mobile.Constants;
using Grid.DataMiner.Properties;
using Grid.DataMiner.Utilities;
using Grid.Measures;
using NLog;

namespace Grid.DataMiner.Mobile
{
	/// <summary>
	/// Most MiningState changes come from recomputing the task states. StartPoll sets Waiting
	/// directly and StopPoll sets Stopped directly.
	/// </summary>
	class MobileDevicePoll : IMiner
	{
		private MiningState _miningState;
		
		/// <summary>
		/// The owner must assign this before profile checks or PollOnlineMeters run with any
		/// profile flag enabled, because those paths call it directly.
		/// </summary>
		public IMeteringsChecker MeteringsChecker;
		/// <summary>
		/// The setter raises StateChanged on every assignment, even when the value is unchanged, so
		/// listeners can see repeated events from UpdateMinerState.
		/// </summary>
		public MiningState MiningState
		{
			get
			{
				return _miningState;
			}
			private set
			{
				_miningState = value;
				if (StateChanged != null)
				{
					StateChanged(this, new MinerStateChangedArgs(this));
				}
			}
		}
		/// <summary>
		/// Only dataMiner_StateChanged sets this, and only to OperatorOnLine. Nothing here sets it
		/// back.
		/// </summary>
		public State State { get; private set; }
		public IEnumerable<IObjectBase> QueryPlan { get {return Tasks.Select(task => task.TaskObject); } }
		/// <summary>
		/// Each object becomes a task through CreateTask, which replaces any existing task with the
		/// same Id.
		/// </summary>
		public void AddToQueryPlan(IEnumerable<IObjectBase> objects)
		{
			AddMeterToPoll(this, new NewDevicesArgs(null, objects));
		}

		/// <summary>
		/// Clearing the plan is a full stop: downloaders are stopped, tasks are detached and
		/// removed, and the state becomes Stopped.
		/// </summary>
		public void ClearQueryPlan()
		{
			StopPoll();
		}

		public IStatistics Statistics { get {return _statistics; } }

		public Config GetConfig()
		{
			return _config;
		}

		public IList<ObjectTasksState> Tasks { get; set; }

		/// <summary>
		/// The config is saved to user settings at once. Existing tasks keep their part states, and
		/// only tasks created afterwards are configured from it.
		/// </summary>
		public void SetConfig(Config config)
		{
			_config = config;
			SaveConfig(config);
		}
		/// <summary>
		/// GetTaskForAgent uses Single, so each object must have exactly one task, or the call
		/// throws.
		/// </summary>
		public void Ignore(IEnumerable<IObjectBase> objects)
		{
			foreach (var task in objects.Select(GetTaskForAgent))
			{
				task.Excluded = ObjectTasksState.ExcludeStatus.Ignored;
			}
		}
		/// <summary>
		/// If every object is a meter agent, the objects are used as they are. Otherwise each one
		/// expands to its child agents from the tree, without duplicates. The result holds one
		/// entry per object, null where no task has that Id.
		/// </summary>
		public IEnumerable<ObjectTasksState> ObjectsState(IEnumerable<IObjectBase> objects)
		{
			var hierarchyObjects = objects.ToList();
			return (hierarchyObjects.All(obj => obj.IsMeterAgent()) ? hierarchyObjects : hierarchyObjects.SelectMany(obj => obj.GetChildAgentFromTree()).Distinct().ToList())
				.Select(o => Tasks.SingleOrDefault(tsk => tsk.TaskObject.Id == o.Id))
				.ToList();
		}
		public event EventHandler<MinerStateChangedArgs> StateChanged;
		public event EventHandler<ObjectTasksState.TaskStateChangedArgs> TaskStateChanged;
		
		private readonly Statistics _statistics = new Statistics();
		/// <summary>
		/// Holds the mobile channels chosen by the last StartPoll. GetOnlineDevices and StopPoll
		/// both read it.
		/// </summary>
		private IList<IObjectBase> _channels = new List<IObjectBase>();
		private Config _config = new Config();

		/// <summary>
		/// The wrapped miner supplies the metering storage, the data downloaders and the device
		/// scanners this poll works with.
		/// </summary>
		private readonly Grid.DataMiner.IMiner _dataMiner;
		private Logger _logger;
		public MobileDevicePoll(Grid.DataMiner.IMiner dataMiner)
		{
			_logger = LogManager.GetCurrentClassLogger();
			_dataMiner = dataMiner;
			// This subscription is never removed here, so the wrapped miner keeps a reference to
			// this instance.
			dataMiner.StateChanged += dataMiner_StateChanged;
			Tasks = new List<ObjectTasksState>();
			_config = InitConfig();
		}
		
		/// <summary>
		/// Stored dates at or before 1900-01-01 count as unset, so Config keeps its own Begin or
		/// End in that case.
		/// </summary>
		private Config InitConfig()
		{
			var config = new Config();
			if(Settings.Default.QueryStartTime > new DateTime(1900, 1, 1))
				config.Begin = Settings.Default.QueryStartTime;
			if (Settings.Default.QueryEndTime > new DateTime(1900, 1, 1))
				config.End = Settings.Default.QueryEndTime;
			config.DayProfile = Settings.Default.QueryDayProfile;
			config.MonthProfile = Settings.Default.QueryMonthProfile;
			config.Profile = Settings.Default.QueryProfile;
			config.TimeSync = Settings.Default.TimeSync;
			config.EventsLog = Settings.Default.QueryEvents;
			return config;
		}
		private void SaveConfig(Config config)
		{
			if(config == null)
				return;
			Settings.Default.QueryStartTime = config.Begin;
			Settings.Default.QueryEndTime = config.End;
			Settings.Default.QueryDayProfile = config.DayProfile;
			Settings.Default.QueryMonthProfile = config.MonthProfile;
			Settings.Default.QueryProfile = config.Profile;
			Settings.Default.TimeSync = config.TimeSync;
			Settings.Default.QueryEvents = config.EventsLog;
			Settings.Default.Save();
		}
		/// <summary>
		/// The task list is rebuilt from scratch. Old agents are deactivated and unsubscribed
		/// before the list is cleared, so their property changes no longer reach this miner.
		/// </summary>
		public void StartPoll(IEnumerable<IObjectBase> channels)
		{
			_logger.Info("Старт мобильного опроса.");
			DeactivateAll();
			foreach (var task in Tasks)
				DetachTask(task);
			Tasks.Clear();
			// Only mobile channels (those with a Statistics child, as the miner tells them) are
			// polled. Their meter agents become tasks.
			var logChannels = channels.Where(channel => channel.Children().FirstOrDefault(child=> child.IsType(ObjectConsts.Statistics)) != null).ToList();
			// Only direct children of each mobile channel that are meter agents become tasks.
			var meterAgents = logChannels.SelectMany(channel => channel.Children().Where(child => child.IsMeterAgent())).ToList();
			_channels = logChannels;
			_logger.Info("Обнаруженно {0} агентов счётчиков в {1} мобильных каналах", meterAgents.Count(), _channels.Count);
			DeactivateAll();
			_logger.Trace("Деактивирую счётчики");
			foreach (var agent in meterAgents)
			{
				CreateTask(agent);
			}
			_logger.Info("Созданно {0} задач", Tasks.Count());
			UpdateStatistics();
			// The state is set to Waiting even when no tasks were created.
			MiningState = MiningState.Waiting;
		}
		/// <summary>
		/// The order matters here. TimeoutsCount is reset before ErrorCounterChanged is attached,
		/// so the reset is not seen by the handler. ConfigureTask marks disabled parts as
		/// Deactivated before CheckTaskForCompleted works out progress, so only enabled parts are
		/// counted.
		/// </summary>
		private void CreateTask(IObjectBase agent)
		{
			var tsk = new ObjectTasksState(agent);
			tsk.TaskStateChanged += TasksStateChanged;
			tsk.TaskExcluded += task_TaskExcluded;

			DeactivateAutoQuery(agent);

			ClearCommunicationErrors(agent);
			agent[Props.TimeoutsCount].Changed += ErrorCounterChanged;

			ConfigureTask(tsk);
			CheckTaskForCompleted(tsk);
			// Any existing task for the same agent Id is detached and removed, and the new task is
			// appended at the end.
			var tasksToDelete = Tasks.Where(tsk1 => tsk1.TaskObject.Id == agent.Id).ToList();
			if (tasksToDelete.Any())
			{
				foreach (var task in tasksToDelete)
				{
					DetachTask(task);
					Tasks.Remove(task);
				}
				_logger.Trace("Задача для счётчика {0} уже создана, обновляем.", tsk.TaskObject.FullName());
			}
			Tasks.Add(tsk);

			if (TaskStateChanged != null)
				TaskStateChanged(this, new ObjectTasksState.TaskStateChangedArgs(tsk));
			_logger.Trace("Добавлена задача для счётчика {0}", tsk.TaskObject.FullName());
		}

		/// <summary>
		/// This must run before a task is dropped. Otherwise its handlers keep firing into this
		/// miner for an agent that is no longer in Tasks.
		/// </summary>
		private void DetachTask(ObjectTasksState task)
		{
			task.TaskStateChanged -= TasksStateChanged;
			task.TaskObject[Props.TimeoutsCount].Changed -= ErrorCounterChanged;
			task.TaskExcluded -= task_TaskExcluded;
		}
		private void task_TaskExcluded(object sender, EventArgs e)
		{
			UpdateStatistics();
		}
		/// <summary>
		/// Enabled parts whose data is already in storage are marked Completed so they are never
		/// dispatched. Progress is completed parts over enabled parts: with 3 enabled parts and 1
		/// completed, it is 1/3.0, about 0.333. With every part deactivated, the divisor is 0 and
		/// the double division gives NaN.
		/// </summary>
		private void CheckTaskForCompleted(ObjectTasksState task)
		{
			var device = task.TaskObject;
			if (_config != null)
			{
				if (_config.Profile && CheckDeviceProfiles(device, IntervalType.Heh30Min, _config.Begin, _config.End))
				{
					task.ProfileQuery = TaskState.Completed;
					_logger.Info("Запрос профиля для счётчика {0} не требуется", device.FullName());
				}
				if (_config.DayProfile && CheckDeviceProfiles(device, IntervalType.Day, _config.Begin, _config.End))
				{
					task.DayProfileQuery = TaskState.Completed;
					_logger.Info("Запрос суточного профиля для счётчика {0} не требуется", device.FullName());
				}
				if (_config.MonthProfile && CheckDeviceProfiles(device, IntervalType.Month, _config.Begin, _config.End))
				{
					task.MonthProfileQuery = TaskState.Completed;
					_logger.Info("Запрос месячного профиля для счётчика {0} не требуется", device.FullName());
				}
				if (_config.TimeSync)
				{
					var difTime = GetDeviceDifTime(device);
					// Time sync counts as done only when a stored difference exists and its
					// absolute value is under 2000.
					if (difTime != null && difTime < 2000)
					{
						task.TimeSynchronization = TaskState.Completed;
						_logger.Info("Корекция времени для счётчика {0} не требуется", device.FullName());
					}
				}
				if (_config.EventsLog && CheckDeviceEvents(device))
				{
					task.EventsQuery = TaskState.Completed;
					_logger.Info("Запрос журналов для счётчика {0} не требуется", device.FullName());
				}

				task.TaskProgress = task.StatesArray.Count(state => state == TaskState.Completed)/
									(1.0 * task.StatesArray.Count(state => state != TaskState.Deactivated));
			}
		}
		private void ConfigureTask(ObjectTasksState task)
		{
			if (_config != null)
			{
				if (!_config.Profile) task.ProfileQuery = TaskState.Deactivated;
				if (!_config.DayProfile) task.DayProfileQuery = TaskState.Deactivated;
				if (!_config.MonthProfile) task.MonthProfileQuery = TaskState.Deactivated;
				if (!_config.EventsLog) task.EventsQuery = TaskState.Deactivated;
				if (!_config.TimeSync) task.TimeSynchronization = TaskState.Deactivated;
			}
		}
		private void TasksStateChanged(object sender, ObjectTasksState.TaskStateChangedArgs e)
		{
			if (TaskStateChanged != null)
				TaskStateChanged(this, e);
			UpdateMinerState();
		}
		/// <summary>
		/// When all tasks share one state, that state decides the result: Ready gives Waiting, Work
		/// gives Working, and Completed, CompletedWithErrors or Deactivated give Completed. Mixed
		/// states with none Ready or Work give Completed if any device is online, and Waiting if
		/// none is. An empty task list also takes that branch, because Distinct().Count() is 0.
		/// Otherwise only tasks that are online count: Working if any of them is Ready or Work,
		/// Paused if not, and Waiting if none are online.
		/// </summary>
		private void UpdateMinerState()
		{
			var taskStates = Tasks.Select(task => task.State).ToList();
			if (taskStates.Distinct().Count() == 1)
			{
				var firstState = taskStates.Distinct().Single();
				switch (firstState)
				{
					case TaskState.Ready:
						MiningState = MiningState.Waiting;
						break;
					case TaskState.Completed:
					case TaskState.CompletedWithErrors:
					case TaskState.Deactivated:
						MiningState = MiningState.Completed;
						break;
					case TaskState.Work:
						MiningState = MiningState.Working;
						break;
				}
			}
			else if (!taskStates.Any(
				state => state == TaskState.Ready || state == TaskState.Work))
			{
				var onlineDevices = GetOnlineDevices();
				if(!onlineDevices.Any())
					MiningState = MiningState.Waiting;
				else 
					MiningState = MiningState.Completed;
			}
			else
			{
				var onlineTasks = NetMapsToTasksStates(GetOnlineDevices()).ToList();
				if (!onlineTasks.Any())
				{
					MiningState = MiningState.Waiting;
				}
				else
				{
					MiningState =  
						onlineTasks.Any(task => task.State == TaskState.Ready || task.State == TaskState.Work) ? 
						MiningState.Working : MiningState.Paused;
				}
			}
		}
		/// <summary>
		/// Only OperatorOnLine is taken over from the wrapped miner.
		/// </summary>
		void dataMiner_StateChanged(object sender, Grid.DataMiner.MinerStateChangedArgs minerStateChangedArgs)
		{
			if (minerStateChangedArgs.State == State.OperatorOnLine)
			{
				State = State.OperatorOnLine;
			}
		}

		/// <summary>
		/// A task whose overall State is Completed returns true at once. Otherwise every enabled
		/// part is checked against stored data, and the first part that is missing returns false. A
		/// time difference that is absent or above 2000 fails.
		/// </summary>
		public bool CheckDevice(IObjectBase agent)
		{
			var task = Tasks.SingleOrDefault(tsk => tsk.TaskObject.Id == agent.Id);
			if (task != null && task.State == TaskState.Completed)
			{
				return true;
			}
			
			if (_config == null)
				return false;

			if (_config.Profile && !CheckDeviceProfiles(agent, IntervalType.Heh30Min, _config.Begin, _config.End))
			{
				return false;
			}
			if (_config.DayProfile && !CheckDeviceProfiles(agent, IntervalType.Day, _config.Begin, _config.End))
			{
				return false;
			}
			if (_config.MonthProfile && !CheckDeviceProfiles(agent, IntervalType.Month, _config.Begin, _config.End))
			{
				return false;
			}
			if (_config.TimeSync)
			{
				var difTime = GetDeviceDifTime(agent);
				if (difTime == null || difTime > 2000)
				{
					return false;
				}
			}
			if (_config.EventsLog && !CheckDeviceEvents(agent))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// The event log counts as read when the stored DateEvents is at or after config End. A
		/// missing DateEvents reads as DateTime's default, which is before any later End.
		/// </summary>
		public bool CheckDeviceEvents(IObjectBase device)
		{
			return device.Get(Props.DateEvents, default(DateTime)) >= _config.End;
		}
		
		/// <summary>
		/// Profiles count as complete when the checker reports no missing intervals. A null device
		/// returns false.
		/// </summary>
		public bool CheckDeviceProfiles(IObjectBase device, IntervalType interval, DateTime startTime, DateTime endTime)
		{
			if (device != null && !MeteringsChecker.CheckMeter(device, interval, startTime, endTime).Any())
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Reads the last stored DevicesCurrentTimeDifference for the agent's device, or for the
		/// agent itself when GetDevice returns null. It returns the absolute value, so a stored
		/// -1500 becomes 1500, and null when no value is stored.
		/// </summary>
		public double? GetDeviceDifTime(IObjectBase device)
		{
			var value = _dataMiner.MeteringStorage.GetMeterings(new MeteringRequestParams(new[] {device.GetDevice() ?? device},
				new[] {new ChannelDescription(Measures.Type.DevicesCurrentTimeDifference)})
			{
				AggregationByChannels = Aggregation.Last
			}).LastOrDefault();
			if (value == null)
				return null;
			if (value.Value != null)
				return Math.Abs((double)value.Value);
			return null;
		}
		/// <summary>
		/// This overload checks only the three profile kinds against the config it is given. Time
		/// sync and events are ignored.
		/// </summary>
		public bool CheckDeviceProfiles(IObjectBase device, Config config)
		{
			if (config.Profile && !CheckDeviceProfiles(device, IntervalType.Heh30Min, config.Begin, config.End))
			{
				return false;
			}
			if (config.DayProfile && !CheckDeviceProfiles(device, IntervalType.Day, config.Begin, config.End))
			{
				return false;
			}
			if (config.MonthProfile && !CheckDeviceProfiles(device, IntervalType.Month, config.Begin, config.End))
			{
				return false;
			}
				return true;
		}
		/// <summary>
		/// Returns the mean TaskProgress of the tasks: 0.5 and 1.0 give 0.75. An empty set gives 0
		/// rather than a division by zero.
		/// </summary>
		private double CountDeviceProgress(IEnumerable<ObjectTasksState> tasks)
		{
			var taskList = tasks as IList<ObjectTasksState> ?? tasks.ToList();
			double progress = 0;
			if (taskList.Any())
			{
				 progress = taskList.Sum(task => task.TaskProgress)/taskList.Count();
			}
			return progress;
		}

		/// <summary>
		/// Does nothing when there are no tasks. UpdateActivity runs first, so Active flags match
		/// the online set before any download is dispatched. Devices on the new net map are matched
		/// to tasks by serial, and only tasks that are not excluded get work.
		/// </summary>
		public void PollOnlineMeters(object sender, NewNetmapProcessedArgs newNetmapProcessedArgs)
		{
			if (Tasks.Any())
			{
				_logger.Info("Проверка задач требующих запуска");
				UpdateActivity();
				foreach (var deviceInfo in newNetmapProcessedArgs.NetMap.DevicesOnZigBee)
				{
					var task = Tasks.SingleOrDefault(tsk => tsk.TaskObject.Get(Props.Serial, "") == deviceInfo.SerialNumber);
					if ( task != null && task.Excluded == ObjectTasksState.ExcludeStatus.None)
					{
						var deviceDownloader = GetDownloaderForAgent(task.TaskObject);
						if (_config != null)
						{
							// A part is dispatched only when it is Ready or CompletedWithErrors,
							// and it is then set to Work. Because of that, later net maps do not
							// request it again while it is pending.
							if (task.EventsQuery == TaskState.Ready || task.EventsQuery == TaskState.CompletedWithErrors)
							{
								_logger.Info("Запрос журналов для счётчика {0}", task.TaskObject.FullName());
								deviceDownloader.ProcessDeviceEvents(task.TaskObject, _config.Begin, _config.End);
								task.EventsQuery = TaskState.Work;
							}
							if (task.ProfileQuery == TaskState.Ready || task.ProfileQuery == TaskState.CompletedWithErrors)
							{
								_logger.Info("Запрос профиля для счётчика {0}", task.TaskObject.FullName());
								// Only the intervals the checker reports as missing are requested,
								// with one download per interval.
								var invervals = MeteringsChecker.CheckMeter(task.TaskObject, IntervalType.Heh30Min, _config.Begin, _config.End).ToList();
								_logger.Info("Обнаруженно {0} интервалов с отсутствующими данными", invervals.Count());
								foreach (var interval in invervals)
								{
									deviceDownloader.ProcessDeviceProfiles(task.TaskObject, IntervalType.Heh30Min, interval.StartTime, interval.EndTime);
								}
								task.ProfileQuery = TaskState.Work;
							}
							if (task.DayProfileQuery == TaskState.Ready || task.DayProfileQuery == TaskState.CompletedWithErrors)
							{
								_logger.Info("Запрос суточного профиля для счётчика {0}", task.TaskObject.FullName());
								var invervals = MeteringsChecker.CheckMeter(task.TaskObject, IntervalType.Day, _config.Begin, _config.End).ToList();
								_logger.Info("Обнаруженно {0} интервалов с отсутствующими данными", invervals.Count());
								foreach (var interval in invervals)
								{
									deviceDownloader.ProcessDeviceProfiles(task.TaskObject, IntervalType.Day, interval.StartTime, interval.EndTime);
								}
								task.DayProfileQuery = TaskState.Work;
							}
							if (task.MonthProfileQuery == TaskState.Ready || task.MonthProfileQuery == TaskState.CompletedWithErrors)
							{
								_logger.Info("Запрос месячного профиля для счётчика {0}", task.TaskObject.FullName());
								var invervals = MeteringsChecker.CheckMeter(task.TaskObject, IntervalType.Month, _config.Begin, _config.End).ToList();
								_logger.Info("Обнаруженно {0} интервалов с отсутствующими данными", invervals.Count());
								foreach (var interval in invervals)
								{
									deviceDownloader.ProcessDeviceProfiles(task.TaskObject, IntervalType.Month, interval.StartTime, interval.EndTime);
								}
								task.MonthProfileQuery = TaskState.Work;
							}
							if (task.TimeSynchronization == TaskState.Ready || task.TimeSynchronization == TaskState.CompletedWithErrors)
							{
								_logger.Info("Запрос на синхронизацию времени для счётчика {0}", task.TaskObject.FullName());
								deviceDownloader.ProcessDeviceTimeSync(task.TaskObject);
								task.TimeSynchronization = TaskState.Work;
							}
						}
					}
				}
				UpdateMinerState();
				UpdateStatistics();
			}
		}
		/// <summary>
		/// Exactly one downloader must serve the meter's logical channel, or Single throws.
		/// </summary>
		private IDeviceDataDownloader GetDownloaderForAgent(IObjectBase meter)
		{
			return _dataMiner.DataDownloaders.Single(loader => loader.Channel.Id == meter.GetLogicalChannel().Id);
		}
		/// <summary>
		/// Statistics are refreshed after each device, not once at the end.
		/// </summary>
		public void AddMeterToPoll(object sender, NewDevicesArgs newDevicesArgs)
		{
			foreach (var device in newDevicesArgs.Devices)
			{
				CreateTask(device);
				UpdateStatistics();
			}
		}
		/// <summary>
		/// The reported progress is split evenly across the parts in Work and added to the count of
		/// finished parts. The total is then divided by the number of enabled parts.
		/// </summary>
		public void TaskProgressChanged(object sender, DevicePollProgressChangedArgs devicePollProgressChangedArgs)
		{
			var task = Tasks.SingleOrDefault(tsk => tsk.TaskObject.Id == devicePollProgressChangedArgs.device.Id);
			if (task != null)
			{
				var progress = devicePollProgressChangedArgs.Progress/
				               task.StatesArray.Count(state => state == TaskState.Work) +
				               task.StatesArray.Count(state => state == TaskState.Completed || state == TaskState.CompletedWithErrors);
				var allState = task.StatesArray.Count(state => state != TaskState.Deactivated);
				task.TaskProgress = progress/allState;
			}
			UpdateStatistics();
		}
		/// <summary>
		/// An agent that is online, not excluded and not yet complete gets Active and
		/// NetAddressDialStart switched on if it was inactive. An agent that is offline or complete
		/// is switched off and its download is cancelled if it was active. An incomplete one also
		/// counts an error. An agent that is online and incomplete but excluded falls into neither
		/// branch and keeps its flags.
		/// </summary>
		private void UpdateActivity()
		{
			_logger.Info("Обновление активности");
			var netMapAllow = NetMapsToTasksStates(GetOnlineDevices()).Select(task => task.TaskObject).ToList();
			foreach (var deviceMeter in Tasks.Select(task => task.TaskObject).ToList())
			{
				if (netMapAllow.Contains(deviceMeter) && GetTaskForAgent(deviceMeter).Excluded == ObjectTasksState.ExcludeStatus.None && !CheckDevice(deviceMeter))
				{
					if (deviceMeter.Get(Props.Active, false) == false)
					{
						_logger.Trace("Включена активнось для счётчика {0}", deviceMeter.FullName());
						deviceMeter.Set(Props.Active, true);
						deviceMeter.Set(Props.NetAddressDialStart, true);
					}
				}
				else if (!netMapAllow.Contains(deviceMeter) || CheckDevice(deviceMeter))
				{
					// A missing Active property reads as true here, so such an agent is always
					// switched off and cancelled.
					if (deviceMeter.Get(Props.Active, true) == true)
					{
						deviceMeter.Set(Props.Active, false);
						deviceMeter.Set(Props.NetAddressDialStart, false);
						GetDownloaderForAgent(deviceMeter).CancelDownload(deviceMeter);
						if (!CheckDevice(deviceMeter))
						{
							CheckForErrors(deviceMeter);
							_logger.Trace("Выключена активность для счётчика {0}, пропала связь", deviceMeter.FullName());
						}
						else
						{
							_logger.Info("Выключена активность для счётчика {0}, счётчик вычитан", deviceMeter.FullName());
						}
					}
				}
			}
		}
		/// <summary>
		/// Each time an incomplete, non-excluded agent drops out, its error count goes up by one.
		/// The third drop, when ErrorCount reaches 3, excludes it as Disconnected.
		/// </summary>
		private void CheckForErrors(IObjectBase meter)
		{
			var task = Tasks.SingleOrDefault(tsk => tsk.TaskObject.Id == meter.Id);
			if (task != null && task.Excluded == ObjectTasksState.ExcludeStatus.None)
			{
				task.ErrorCount++;
				_logger.Info("Счётчик ошибок для {0} {1}", meter.FullName(), task.ErrorCount);
				if (task.ErrorCount > 2)
				{
					task.Excluded = ObjectTasksState.ExcludeStatus.Disconnected;
					_logger.Info("счётчик {0} исключён из опроса из за пропадания из дерева ZigBee", meter.FullName());
				}
			}
		}
		
		/// <summary>
		/// The handler treats sender as the agent. When TimeoutsCount becomes exactly 3, the task
		/// is excluded with Error and its download is cancelled. Other values are ignored.
		/// </summary>
		private void ErrorCounterChanged(object sender, Grid.PropertyBaseChangedEventArg propertyBaseChangedEventArg)
		{
			if (propertyBaseChangedEventArg.NewValue != null && (propertyBaseChangedEventArg.NewValue as int? == 3))
			{
				GetTaskForAgent(sender as IObjectBase).Excluded = ObjectTasksState.ExcludeStatus.Error;
				GetDownloaderForAgent(sender as IObjectBase).CancelDownload(sender as IObjectBase);
				
			}
		}
		/// <summary>
		/// Clears Active on the agents of the current tasks. The list is copied first, so the loop
		/// does not depend on Tasks while it runs.
		/// </summary>
		private void DeactivateAll()
		{
			foreach (var meter in Tasks.Select(task => task.TaskObject).ToList())
			{
				meter.Set(Props.Active, false);
			}
		}
		/// <summary>
		/// _channels is kept after the stop, so GetOnlineDevices and UpdateStatistics still scan
		/// the last chosen channels.
		/// </summary>
		public void StopPoll()
		{
			foreach (var channel in _channels)
			{
				var downloader = _dataMiner.DataDownloaders.SingleOrDefault(loader => loader.Channel.Id == channel.Id);
				if (downloader != null)
				{
					downloader.Stop();
				}
			}
			foreach (var task in Tasks)
			{
				DetachTask(task);
			}
			Tasks.Clear();
			MiningState = MiningState.Stopped;
		}

		#region Helpers
		
		/// <summary>
		/// Called for each new task before it is added, so the agent's own automatic querying and
		/// related flags are off while this miner drives it.
		/// </summary>
		private void DeactivateAutoQuery(IObjectBase agent)
		{
			agent.Set(Props.AutoQuery, false);
			agent.Set(Props.OnlyEvent, false);
			agent.Set(Props.EnumerationFromIndication, false);
			agent.Set(Props.ComErrorsOn, false);
			agent.Set(Props.RelayOn, false);
			agent.Set(Props.ControlTariff, false);

			agent.Set(Props.ErrorsCount, 0);
		}
		/// <summary>
		/// Combines the downloader's progress for the meter with the count of finished parts, then
		/// divides by the number of enabled parts.
		/// </summary>
		private void UpdateTaskProgress(ObjectTasksState task)
		{
			var device = task.TaskObject;
			var prog = GetDownloaderForAgent(device).GetProgressForMeter(device);

			var compCount = task.StatesArray.Count(state => state == TaskState.Completed || state == TaskState.CompletedWithErrors);
			var enabledCount = task.StatesArray.Count(state => state != TaskState.Deactivated);
			task.TaskProgress = (prog + compCount) / enabledCount;
		}
		private void ClearCommunicationErrors(IObjectBase agent)
		{
			agent.Set(Props.TimeoutsCount, 0);
		}
		private IEnumerable<IObjectBase> GetExcludedDevices()
		{
			return Tasks.Where(tsk => tsk.Excluded != ObjectTasksState.ExcludeStatus.None).Select(tsk=>tsk.TaskObject).ToList();
		}
		private int CountCompletedTasks()
		{
			return CountCompletedTasks(Tasks);
		}
		private int CountCompletedTasks(IEnumerable<ObjectTasksState> tasks)
		{
			return tasks.Count(task => task.State == TaskState.Completed || task.State == TaskState.CompletedWithErrors);
		}
		/// <summary>
		/// Maps net-map devices to tasks by serial and drops devices that have no task. A missing
		/// serial reads as an empty string. SingleOrDefault throws if two tasks share a serial.
		/// </summary>
		private IEnumerable<ObjectTasksState> NetMapsToTasksStates(IEnumerable<NetMap.Device> deviceInfos)
		{
			return deviceInfos.Select(deviceInfo => Tasks.SingleOrDefault(tsk => tsk.TaskObject.Get(Props.Serial, String.Empty) == deviceInfo.SerialNumber)).Where(task => task!=null).ToList();
		}
		/// <summary>
		/// Gathers the devices from every net map of each chosen channel's scanner. Each channel
		/// needs exactly one scanner, or Single throws. Duplicates are removed using NetMap.Device
		/// equality.
		/// </summary>
		private IEnumerable<NetMap.Device> GetOnlineDevices()
		{
			var allowedAdresesses = new List<NetMap.Device>();
			foreach (var channel in _channels)
			{
				var one = _dataMiner.DeviceScanners.Single(scan => scan.Channel.Id == channel.Id).NetMaps.SelectMany(map => map.Value.DevicesOnZigBee).Distinct();
				allowedAdresesses.AddRange(one);
			}
			return allowedAdresesses.Distinct().ToList();
		}

		private ObjectTasksState GetTaskForAgent(IObjectBase agent)
		{
			return Tasks.Single(task => task.TaskObject.Id == agent.Id);
		}
		/// <summary>
		/// NotStarted and any unlisted status map to Completed, so such a part is not dispatched
		/// again.
		/// </summary>
		private TaskState pollStatusToTskState(DevicePollStatus status)
		{
			switch (status)
			{
				case DevicePollStatus.Started:
					return TaskState.Work;
				case DevicePollStatus.Failure:
					return TaskState.CompletedWithErrors;
				case DevicePollStatus.Completed:
				case DevicePollStatus.NotStarted:
					return TaskState.Completed;
				default:
					return TaskState.Completed;
			}
		}
		/// <summary>
		/// The arguments are passed in this order: task total, completed tasks, mean progress,
		/// online device count, and then completed tasks, mean progress and agents among online
		/// tasks, followed by excluded agents. GetOnlineDevices is called anew for each online
		/// figure.
		/// </summary>
		private void UpdateStatistics()
		{
			_statistics.Set(Tasks.Count,
				CountCompletedTasks(),
				CountDeviceProgress(Tasks),
				GetOnlineDevices().Count(),
				CountCompletedTasks(NetMapsToTasksStates(GetOnlineDevices())),
				CountDeviceProgress(NetMapsToTasksStates(GetOnlineDevices())),
				NetMapsToTasksStates(GetOnlineDevices()).Select(task => task.TaskObject),
				GetExcludedDevices());
		}

		/// <summary>
		/// A failed event read excludes the task as TimerOut and recomputes its progress. On
		/// failure, statistics are refreshed twice.
		/// </summary>
		public void EventReaded(object sender, DevicePollCompletedArgs devicePollCompletedArgs)
		{
			GetTaskForAgent(devicePollCompletedArgs.Device).EventsQuery = pollStatusToTskState(devicePollCompletedArgs.PollStatus);
			if (devicePollCompletedArgs.PollStatus == DevicePollStatus.Failure)
			{
				GetTaskForAgent(devicePollCompletedArgs.Device).Excluded = ObjectTasksState.ExcludeStatus.TimerOut;
				UpdateTaskProgress(GetTaskForAgent(devicePollCompletedArgs.Device));
				UpdateStatistics();
				_logger.Info("Команда запроса журналов для счётчика {0} завершена с ошибкой. Счётчик исключён из опроса.", devicePollCompletedArgs.Device.FullName());
			}
			UpdateStatistics();
		}
		/// <summary>
		/// ProfileType comes from the command data and reads as 1 when it is missing. 0 sets the
		/// half-hour profile, 2 the day profile and 3 the month profile. Any other value updates no
		/// part, but a failure still excludes the task.
		/// </summary>
		public void ProfileReaded(object sender, DevicePollCompletedArgs devicePollCompletedArgs)
		{
			var profileType = devicePollCompletedArgs.Command.CommandData.Get(Props.ProfileType, 1);
			var tsk = GetTaskForAgent(devicePollCompletedArgs.Device);
			
			switch (profileType)
			{
				case 0:
					tsk.ProfileQuery = pollStatusToTskState(devicePollCompletedArgs.PollStatus);
					break;
				case 2:
					tsk.DayProfileQuery = pollStatusToTskState(devicePollCompletedArgs.PollStatus);
					break;
				case 3:
					tsk.MonthProfileQuery = pollStatusToTskState(devicePollCompletedArgs.PollStatus);
					break;
			}

			if (devicePollCompletedArgs.PollStatus == DevicePollStatus.Failure)
			{
				GetTaskForAgent(devicePollCompletedArgs.Device).Excluded = ObjectTasksState.ExcludeStatus.TimerOut;
				UpdateTaskProgress(tsk);
				UpdateStatistics();
				_logger.Info("Команда запроса профиля для счётчика {0} завершена с ошибкой. Счётчик исключён из опроса.", devicePollCompletedArgs.Device.FullName());
			}
			UpdateStatistics();
		}
		/// <summary>
		/// Time sync results follow the same pattern as EventReaded: the part takes the mapped
		/// status, and a failure excludes the task as TimerOut and recomputes its progress.
		/// </summary>
		public void TimeSynced(object sender, DevicePollCompletedArgs devicePollCompletedArgs)
		{
			GetTaskForAgent(devicePollCompletedArgs.Device).TimeSynchronization = pollStatusToTskState(devicePollCompletedArgs.PollStatus);
			if (devicePollCompletedArgs.PollStatus == DevicePollStatus.Failure)
			{
				GetTaskForAgent(devicePollCompletedArgs.Device).Excluded = ObjectTasksState.ExcludeStatus.TimerOut;
				UpdateTaskProgress(GetTaskForAgent(devicePollCompletedArgs.Device));
				UpdateStatistics();
				_logger.Info("Команда синхронизации времени для счётчика {0} завершена с ошибкой. Счётчик исключён из опроса.", devicePollCompletedArgs.Device.FullName());
			}
			UpdateStatistics();
		}
		#endregion
	}
}
