/*
 * Drives the main journal window: it holds the query range, the records shown in the grid and the
 * connection status text. A JournalRecordsReader is taken from ConnectionsConfig when the current
 * connection needs connecting and is asked for a count and for records between _from and _to. Its
 * RecordsLoaded event replaces the list, and RecordsAdded appends live records and sends balloon
 * messages. Choosing an interval, moving it or switching connection all end in GetRecordsAsync.
 * Records is locked on every write because the grid reads it from another thread.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Valnevia.Journal.Viewer.Model;
using System.Windows.Data;
using System.Text;
using Valnevia.Journal.Viewer.Messages;
using Valnevia.Journal.Viewer.Model.Configuration.NotificationConfiguration;
using Valnevia.Journal.Viewer.Model.Configuration.ConnectionsConfiguration;
using Valnevia.Journal.Viewer.Properties;

namespace Valnevia.Journal.Viewer.ViewModel
{
    class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// The Day, Week and Month templates from QueryInterval.CreateIntervals; _selectedInterval
        /// indexes this array.
        /// </summary>
        private QueryInterval[] _intervals;
        private int _selectedInterval;
        private JournalRecordsReader _reader;
        private ICommand _prevIntervalCommand;
        private ICommand _nextIntervalCommand;
        private ICommand _setCurrentIntervalCommand;
        private ICommand _closeCommand;
        private ICommand _scrollToStartCommand;
        private ICommand _scrollToEndCommand;
        private string _connectionStatus;

        /// <summary>
        /// The range actually queried. It starts as the selected interval's range, but MoveInterval
        /// shifts it, so it can differ from _intervals[_selectedInterval].From and To.
        /// </summary>
        private DateTime _from;
        private DateTime _to;

        /// <summary>
        /// Scroll targets for the view: AddRecords sets ElemToScroll to the newest record while
        /// autoscroll is on, and the scroll commands set PositionToScroll.
        /// </summary>
        private object _elemToScroll;
        private int _positionToScroll;
        private bool _isAutoscrollEnabled;

        public MainViewModel()
        {
            ConnectionStatus = Resources.Disconnected;
            JournalServSelector = new JournalServSelectorViewModel();
            MainMenu = new Menu.MainMenuViewModel(this);
            Records = new ObservableCollection<RecordViewModel>();
            // включение синхронизации коллекции для связывания ее с потоком сторонней библиотеки Xceed DataGrid
            BindingOperations.EnableCollectionSynchronization(Records, Records);

            _intervals = QueryInterval.CreateIntervals();
            // _from and _to still hold default values, so the setter always reloads here. No
            // reader is attached yet, so that load only empties the list.
            SelectedIntervalIndex = 0; // сначала выбирается текущий день
            _isAutoscrollEnabled = true;

            // The constructor never calls AfterConnect itself; a reader is attached only in
            // Configuration_CurrentConnectionChanged.
            ConnectionsConfig.CurrentConnectionChanged += Configuration_CurrentConnectionChanged;
            if (ConnectionsConfig.CurrentConnection.NeedConnect)
                ConnectionsConfig.Connect();
        }

        /// <summary>
        /// Each command is created on first read and then reused.
        /// </summary>
        public ICommand NextIntervalCommand => _nextIntervalCommand ?? (_nextIntervalCommand = new RelayCommand(SetNextInterval));
        public ICommand PrevIntervalCommand => _prevIntervalCommand ?? (_prevIntervalCommand = new RelayCommand(SetPrevInterval));
        public ICommand CloseCommand => _closeCommand ?? (_closeCommand = new RelayCommand(Close));
        public ICommand SetCurrentIntervalCommand => _setCurrentIntervalCommand ?? (_setCurrentIntervalCommand = new RelayCommand(SetCurrentInterval));
        public ICommand ScrollToStartCommand => _scrollToStartCommand ?? (_scrollToStartCommand = new RelayCommand(ScrollToStart));
        public ICommand ScrollToEndCommand => _scrollToEndCommand ?? (_scrollToEndCommand = new RelayCommand(ScrollToEnd));
        public JournalServSelectorViewModel JournalServSelector { get; }
        public Menu.MainMenuViewModel MainMenu { get; }
        public QueryInterval[] Intervals => _intervals;
        public int SelectedIntervalIndex
        {
            get => _selectedInterval;
            set
            {
                // The index is stored even when nothing reloads, and any value outside 0 to 2
                // throws on the array access below. A reload happens only when the template's
                // range differs from the current one. For example, after moving Day back by one,
                // selecting Day again reloads today, and SetCurrentInterval depends on this.
                _selectedInterval = value;
                if (_from != _intervals[_selectedInterval].From ||
                    _to != _intervals[_selectedInterval].To)
                {
                    _from = _intervals[_selectedInterval].From;
                    _to = _intervals[_selectedInterval].To;
                    GetRecordsAsync();
                    RaisePropertyChanged("SelectedIntervalIndex");
                    RaisePropertyChanged("From");
                    RaisePropertyChanged("To");
                }
            }
        }

        public int PositionToScroll
        {
            get => _positionToScroll;
            set
            {
                _positionToScroll = value;
                RaisePropertyChanged("PositionToScroll");
            }
        }
        public object ElemToScroll
        {
            get => _elemToScroll;
            set
            {
                _elemToScroll = value;
                RaisePropertyChanged("ElemToScroll");
            }
        }

        public bool IsAutoscrollEnabled
        {
            get => _isAutoscrollEnabled;
            set
            {
                _isAutoscrollEnabled = value;
                RaisePropertyChanged("IsAutoscrollEnabled");
            }
        }

        public string ConnectionStatus
        {
            get => _connectionStatus;
            private set
            {
                _connectionStatus = value;
                RaisePropertyChanged("ConnectionStatus");
            }
        }
        public string From => _from.ToString();
        public string To => _to.ToString();
        /// <summary>
        /// Reports 0 while no reader is attached.
        /// </summary>
        public int CountAllRecords
        {
            get
            {
                if (_reader is null)
                    return 0;
                return _reader.TotalCountRecords;
            }
        }
        public int CountCurrentRecords => Records.Count;
        public ObservableCollection<RecordViewModel> Records { get; }

        /// <summary>
        /// The order matters: the old reader is detached first, a new one is attached only if the
        /// new current connection needs connecting, and the reload then runs against whatever
        /// reader is left.
        /// </summary>
        private void Configuration_CurrentConnectionChanged(object sender, EventArgs e)
        {
            AfterDisconnect();
            AfterConnect();
            GetRecordsAsync();
        }

        /// <summary>
        /// Clears the list and refreshes both counts at once. With no reader it stops there, and
        /// the status stays at whatever AfterDisconnect set. Otherwise the status becomes
        /// RequestingToDB until Reader_RecordsLoaded sets Connected.
        /// </summary>
        private void GetRecordsAsync()
        {
            Records.Clear();
            RaisePropertyChanged("CountCurrentRecords");
            RaisePropertyChanged("CountAllRecords");

            if (_reader is null)
                return;
            ConnectionStatus = Resources.RequestingToDB;
            // Neither call is waited on here; the records come back through the RecordsLoaded
            // event.
            _reader.GetRecordsConuntAsync();
            _reader.LoadRecordsAsync(_from, _to);
        }
        
        private void AfterConnect()
        {
            // For a connection that does not need connecting, _reader stays null (AfterDisconnect
            // has already cleared it), so later loads just empty the list.
            if (!ConnectionsConfig.CurrentConnection.NeedConnect)
                return;
            _reader = ConnectionsConfig.CurrentReader;
            _reader.RecordsLoaded += Reader_RecordsLoaded;
            _reader.RecordsAdded += Reader_RecordsAdded;
            _reader.ConnectionStateChanged += Reader_ConnectionStateChanged;
        }
        private void Reader_ConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            // Only a lost connection (NewState false) is handled; a state of true is ignored here.
            if (!e.NewState)
                AfterDisconnect();
        }
        /// <summary>
        /// Removing all three handlers stops a previous reader from writing into this list after a
        /// switch. It is harmless with no reader, and it always shows the Disconnected status.
        /// </summary>
        private void AfterDisconnect()
        {
            if (!(_reader is null))
            {
                _reader.RecordsAdded -= Reader_RecordsAdded;
                _reader.RecordsLoaded -= Reader_RecordsLoaded;
                _reader.ConnectionStateChanged -= Reader_ConnectionStateChanged;
                _reader = null;
            }
            ConnectionStatus = Resources.Disconnected;
        }

        
        private void Close()
        {
            // The configuration is saved before disconnecting, and only then is ExitMessage sent
            // to whoever shuts the application down.
            ConnectionsConfig.SaveConnectionsConfig();
            ConnectionsConfig.Disconnect();
            Messenger.Default.Send(new ExitMessage());
        }

        private void AddRecords(JournalReadRecord[] records, bool addedfromUpdate = false)
        {
            foreach (var rec in records)
            {
                var recordVM = new RecordViewModel(rec, addedfromUpdate);
                // The lock object is Records itself, the same one passed to
                // EnableCollectionSynchronization, so these writes and the grid's reads do not
                // overlap.
                lock (Records)
                    Records.Add(recordVM);
                // Balloon messages are sent only for live updates, never for a full load.
                if (addedfromUpdate)
                    Messenger.Default.Send(GenerateNewBalloonMessage(recordVM));
            }
            if (_isAutoscrollEnabled)
            {
                RecordViewModel last;
                lock (Records)
                    last = Records.LastOrDefault();
                if (last != null)
                    ElemToScroll = last;
            }
        }

        /// <summary>
        /// Builds one "label: value" line for each field. The User, Parameter and Value lines are
        /// left out when empty. Value is shown only when it is a non-empty string, because "as
        /// string" turns any other type, such as a number, into null. The balloon and auto-show
        /// flags come from NotificationConfig for the record's priority.
        /// </summary>
        private ShowNewBalloonMessage GenerateNewBalloonMessage(RecordViewModel recordVM)
        {
            var sb = new StringBuilder();
            sb.AppendFormat("{0}: ", Resources.EventLevel);
            sb.Append(recordVM.EventLevel);
            sb.AppendLine();
            sb.AppendFormat("{0}: ", Resources.EventCode);
            sb.Append(recordVM.Code);
            sb.AppendLine();
            sb.AppendFormat("{0}: ", Resources.ProductName);
            sb.Append(recordVM.Product);
            sb.AppendLine();
            sb.AppendFormat("{0}: ", Resources.ModuleName);
            sb.Append(recordVM.Module);
            sb.AppendLine();
            if (!string.IsNullOrEmpty(recordVM.User))
            {
                sb.AppendFormat("{0}: ", Resources.UserName);
                sb.Append(recordVM.User);
                sb.AppendLine();
            }
            if (!string.IsNullOrEmpty(recordVM.Parameter))
            {
                sb.AppendFormat("{0}: ", Resources.ParameterName);
                sb.Append(recordVM.Parameter);
                sb.AppendLine();
            }
            if (!string.IsNullOrEmpty(recordVM.Value as string))
            {
                sb.AppendFormat("{0}: ", Resources.ParameterValue);
                sb.Append(recordVM.Value);
                sb.AppendLine();
            }
            NotificationParams parameters = NotificationConfig.GetParams(recordVM.Priority);
            return new ShowNewBalloonMessage(Resources.NewEventReceived, sb.ToString(), recordVM.Priority,
                parameters.IsBalloonNotificationEnabled, parameters.IsAutoShowWindowEnabled);
        }

        /// <summary>
        /// Live records are appended to the list; the status text is left unchanged.
        /// </summary>
        private void Reader_RecordsAdded(object sender, RecordsAddedEventArgs e)
        {
            AddRecords(e.LastRecords, addedfromUpdate: true);
            RaisePropertyChanged("CountCurrentRecords");
            RaisePropertyChanged("CountAllRecords");
        }

        /// <summary>
        /// A full load replaces the list and is the only place that sets the status to Connected.
        /// </summary>
        private void Reader_RecordsLoaded(object sender, RecordsAddedEventArgs e)
        {
            lock (Records)
                Records.Clear();
            AddRecords(e.LastRecords, addedfromUpdate: false);
            RaisePropertyChanged("CountCurrentRecords");
            RaisePropertyChanged("CountAllRecords");
            ConnectionStatus = Resources.Connected;
        }

        private void SetPrevInterval()
        {
            MoveInterval(false);
        }

        private void SetNextInterval()
        {
            MoveInterval(true);
        }

        /// <summary>
        /// Shifts both ends by one unit of the selected type without changing
        /// SelectedIntervalIndex. For Week, Mon 6 to Mon 13 becomes Mon 13 to Mon 20. For Month,
        /// the ends start on day 1, so AddMonths keeps them on day 1, for example 1 Dec to 1 Jan
        /// becomes 1 Jan to 1 Feb.
        /// </summary>
        private void MoveInterval(bool forward)
        {
            var sign = forward ? 1 : -1;
            switch (_intervals[_selectedInterval].Type)
            {
                case QueryIntervalType.Day:
                    _from = _from.AddDays(sign);
                    _to = _to.AddDays(sign);
                    break;

                case QueryIntervalType.Week:
                    _from = _from.AddDays(7 * sign);
                    _to = _to.AddDays(7 * sign);
                    break;

                case QueryIntervalType.Month:
                    _from = _from.AddMonths(sign);
                    _to = _to.AddMonths(sign);
                    break;
            }
            RaisePropertyChanged("From");
            RaisePropertyChanged("To");
            GetRecordsAsync();
        }

        private void SetCurrentInterval()
        {
            // Assigning the same index makes the setter compare the range again, which returns to
            // the period containing now; if the range is already there, nothing reloads.
            SelectedIntervalIndex = _selectedInterval;
        }

        private void ScrollToEnd()
        {
            if (Records.Count > 0)
            {
                // PositionToScroll passes through Count - 2 before it settles on the last index,
                // so the view gets two notifications. With a single record, the first value is -1.
                PositionToScroll = Records.Count - 2;
                PositionToScroll = Records.Count - 1;
            }
        }

        private void ScrollToStart()
        {
            if (Records.Count > 0)
            {
                // As with ScrollToEnd, the value passes through -1 first, so the view is notified
                // twice and ends at index 0.
                PositionToScroll = -1;
                PositionToScroll = 0;
            }
        }
    }
}
