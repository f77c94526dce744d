/*
 * Configures a remote display through one serial port, in either Optoport or UsbRF connection
 * mode. Each command opens a modal communication dialog that runs one exchange method on a
 * BackgroundWorker. Exchange methods build queries through the display protocol, send them with
 * retries in Send, and append timestamped lines to the bound Result log. Writing configuration is
 * a fixed chain: open the port, write values to RAM, save them, then read them back from Fram and
 * compare. The shared SerialPort is closed whenever a dialog ends, and user settings are loaded in
 * the constructor and saved on a close request.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using RCD.Model;
using RCD.View;
using CommunicationView = RCD.View.CommunicationView;
using VELRENIA.RCD.Model;
using VELRENIA.RCD.Properties;
using VELRENIA.Utils;
using RCD.ViewModel;
using VELRENIA.RCD.ViewModel;

namespace VELRENIA.RCD.ViewModel
{
    using Utils = VELRENIA.RCD.Model.Utils;

    public class RemoteCustomerDisplayViewModel : ClosedViewModel
    {
        /// <summary>
        /// Every exchange shares this one port. PortName, BaudRate and TimeoutAnswer read and write
        /// its settings directly, and ShowCommunicationView closes it after each dialog.
        /// </summary>
        private readonly SerialPort _serialPort = new SerialPort();
        /// <summary>
        /// DisplayProtocol returns this same instance in both modes; the mode reaches it only
        /// through the UsbRfFlag argument on each query builder.
        /// </summary>
        private readonly IDisplayProtocol _optoProtocol = new OptoportDisplayProtocol();

        private ConnectionMode _connectionMode;
        private bool _isExtendedMode;
        private int _updatePeriod = 10;
        private int _sleepTimeout = 60;

        private readonly DisplayAddressViewModel _address = new DisplayAddressViewModel();
        private string _result;

        /// <summary>
        /// UpdatePeriod is multiplied by this before it is written and compared, and the value read
        /// back is divided by it. For example, 10 is sent as 600000.
        /// </summary>
        private const int PeriodFactor = 60000;
        /// <summary>
        /// SleepTimeout is scaled the same way, so 60 is sent as 60000.
        /// </summary>
        private const int SleepFactor = 1000;
        private string _softwareVersion;
        private sbyte _rssi;
        private string _sourceAddress;
        private ICommand _writeConfigCommand;

        public RemoteCustomerDisplayViewModel()
        {
            InitSerialPort();

            LoadSettings();

            // The close command is enabled only while the port is open, and restart is enabled
            // only in Optoport mode. Each command parameter must be a Window whose Parent becomes
            // the dialog owner.
            CloseSerialChannelCommand = new RelayCommand<object>(w =>
                ShowCommunicationView((Window) w, DisconnectExchange), w => !CanConnect());
            RestartDisplayCommand = new RelayCommand<object>(w =>
                ShowCommunicationView((Window) w, RestartDisplayExchange), o => !UsbRfFlag);
            ReadConfigCommand = new RelayCommand<object>(w =>
                ShowCommunicationView((Window) w, ReadConfigExchange));
        }

        /// <summary>
        /// Fixed 9600 8N1 framing with RTS and DTR raised and a 100 ms write timeout. PortName and
        /// ReadTimeout come from LoadSettings instead.
        /// </summary>
        private void InitSerialPort()
        {
            _serialPort.BaudRate = 9600;
            _serialPort.WriteTimeout = 100;
            _serialPort.StopBits = StopBits.One;
            _serialPort.Parity = Parity.None;
            _serialPort.DataBits = 8;
            _serialPort.RtsEnable = true;
            _serialPort.DtrEnable = true;
        }

        public ConnectionMode ConnectionMode
        {
            get { return _connectionMode; }
            set
            {
                _connectionMode = value;
                RaisePropertyChanged(() => ConnectionMode);
                // UsbRfFlag is derived from ConnectionMode, so its binding must be notified here
                // as well.
                RaisePropertyChanged(() => UsbRfFlag);
            }
        }

        public string PortName
        {
            get { return _serialPort.PortName; }
            set
            {
                _serialPort.PortName = value;
                RaisePropertyChanged(() => PortName);
            }
        }

        public IEnumerable<string> PortNames
        {
            get { return SerialPort.GetPortNames(); }
        }

        private IDisplayProtocol DisplayProtocol
        {
            get { return _optoProtocol; }
        }

        public DisplayAddressViewModel Address
        {
            get { return _address; }
        }


        public bool UsbRfFlag
        {
            get { return (ConnectionMode == ConnectionMode.UsbRF); }
            // Assigning false always selects Optoport. Reading it is true only for UsbRF, so any
            // other ConnectionMode reads as false.
            set { ConnectionMode = (value ? ConnectionMode.UsbRF : ConnectionMode.Optoport); }
        }

        public bool IsExtendedMode
        {
            get { return _isExtendedMode; }
            set
            {
                _isExtendedMode = !_isExtendedMode;
                RaisePropertyChanged(() => IsExtendedMode);
            }
        }


        public BaudRates BaudRate
        {
            // The raw integer rate is cast to BaudRates, so a rate with no named member still
            // round-trips as a number.
            get { return (BaudRates) _serialPort.BaudRate; }
            set
            {
                _serialPort.BaudRate = (int) value;
                RaisePropertyChanged(() => BaudRate);
            }
        }

        public int TimeoutAnswer
        {
            get { return _serialPort.ReadTimeout; }
            set
            {
                _serialPort.ReadTimeout = value;
                RaisePropertyChanged(() => TimeoutAnswer);
            }
        }

        /// <summary>
        /// This is the number of attempts Send makes. A value of 0 means no query is written and
        /// Send throws "no reply" at once.
        /// </summary>
        public byte CountRetry { get; set; }

        public string Result
        {
            get { return _result; }
            set
            {
                _result = value;
                RaisePropertyChanged(() => Result);
            }
        }

        public int UpdatePeriod
        {
            get { return _updatePeriod; }
            set
            {
                _updatePeriod = value;
                RaisePropertyChanged(() => UpdatePeriod);
            }
        }

        public int SleepTimeout
        {
            get { return _sleepTimeout; }
            set
            {
                _sleepTimeout = value;
                RaisePropertyChanged(() => SleepTimeout);
            }
        }

        public string SoftwareVersion
        {
            get { return _softwareVersion; }
            set
            {
                _softwareVersion = value;
                RaisePropertyChanged(() => SoftwareVersion);
            }
        }

        public sbyte RSSI
        {
            get { return _rssi; }
            set
            {
                _rssi = value;
                RaisePropertyChanged(() => RSSI);
            }
        }

        public string SourceAddress
        {
            get { return _sourceAddress; }
            set
            {
                _sourceAddress = value;
                RaisePropertyChanged(() => SourceAddress);
            }
        }

        /// <summary>
        /// Writes the query up to CountRetry times. When a wait ends in TimeoutException, the next
        /// attempt starts. The first reply accepted by onReply is logged and returned.
        /// </summary>
        private byte[] Send(byte[] query, Func<byte[], bool> onReply, BackgroundWorker worker, DoWorkEventArgs e)
        {
            try
            {
                for (var i = 0; i < CountRetry; i++)
                {
                    AddMsgToLog(String.Format("  -->  {0}", Utils.ByteArrayToHexString(query)));
                    byte[] buffer;
                    try
                    {
                        // The cancel callback lets the wait end early when the user cancels the
                        // worker.
                        buffer = SendSync(query, onReply, () => (worker.CancellationPending));
                    }
                    catch (TimeoutException)
                    {
                        continue;
                    }
                    AddMsgToLog(String.Format("  <--  {0}", Utils.ByteArrayToHexString(buffer)));
                    return buffer;
                }
                // Reached only when every attempt timed out. The exception ends the calling
                // exchange, so none of its later steps run.
                throw new InvalidOperationException("Нет ответа");
            }
            catch (global::RCD.Model.CancelWaitException)
            {
                // The worker result is marked cancelled before the exception is rethrown, so the
                // whole exchange stops instead of moving to its next step.
                e.Cancel = true;
                throw;
            }
        }

        /// <summary>
        /// Writes the whole query, then waits through WaitForReply, which is given the reply check
        /// and the cancel check.
        /// </summary>
        private byte[] SendSync(byte[] query, Func<byte[], bool> checkHandler, Func<bool> cancelHandler)
        {
            _serialPort.Write(query, 0, query.Length);

            return _serialPort.WaitForReply(checkHandler, cancelHandler);
        }

        /// <summary>
        /// Runs one exchange inside a modal CommunicationView owned by the given window's parent.
        /// The finally block closes the port however the dialog ends, so each command starts from a
        /// closed port.
        /// </summary>
        private void ShowCommunicationView(Window owner, DoWorkEventHandler work)
        {
            var vm = new CommunicationViewModel(work, OnComplete);

            var view = new CommunicationView {Owner = (Window) owner.Parent, DataContext = vm};
            try
            {
                view.ShowDialog();
            }
            finally
            {
                if (_serialPort.IsOpen)
                    _serialPort.Close();
            }
        }

        /// <summary>
        /// Only failures are written to the log; success and cancellation add nothing here.
        /// </summary>
        private void OnComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                AddMsgToLog(e.Error.Message);
            }
        }

        /// <summary>
        /// Progress is reported before the close, so the dialog names the port being closed.
        /// </summary>
        private void DisconnectExchange(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            if (worker == null)
                throw new ArgumentNullException();

            worker.ReportProgress(50, String.Format("Закрытие порта {0}...", _serialPort.PortName));

            _serialPort.Close();
        }

        /// <summary>
        /// Holds BREAK for 100 ms, releases it for another 100 ms, then discards bytes already
        /// received so stale data cannot be taken as the next reply. Every UsbRF exchange calls
        /// this before its first query.
        /// </summary>
        private void USBRF_Prepare()
        {
            SendBreak(true);
            SendBreak(false);
            ClearRXBuffer();

            AddMsgToLog("\n  -->  Сигнал BREAK (100 мс.)\n");
        }

        private void SendBreak(Boolean state)
        {
            _serialPort.BreakState = state;
            // Blocks the worker thread, so a full prepare costs about 200 ms.
            System.Threading.Thread.Sleep(100);
        }

        private void ClearRXBuffer()
        {
            _serialPort.DiscardInBuffer();    
        }

        /// <summary>
        /// Created on first access. It can run only when Address.CanSetAddress allows it.
        /// </summary>
        public ICommand WriteConfigCommand
        {
            get
            {
                return _writeConfigCommand ??
                       (_writeConfigCommand =
                           new RelayCommand<object>(WriteSerialNumber, o => Address.CanSetAddress()));
            }
        }

        private void WriteSerialNumber(object window)
        {
            ShowCommunicationView((Window) window, WriteSerialNumberExchange);
        }

        /// <summary>
        /// The order is required. The port must be open before writing, and SaveConfigExchange
        /// saves and then checks the values WriteConfigExchange just put into RAM. An exception in
        /// any step skips the steps after it.
        /// </summary>
        private void WriteSerialNumberExchange(object sender, DoWorkEventArgs e)
        {
            ConnectExchange(sender, e);
            WriteConfigExchange(sender, e);
            SaveConfigExchange(sender, e);
        }

        private bool CanConnect()
        {
            return !_serialPort.IsOpen;
        }

        /// <summary>
        /// Opens the port only if it is closed, so calling this again on an open port only reports
        /// progress.
        /// </summary>
        private void ConnectExchange(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            if (worker == null)
                throw new ArgumentNullException();

            worker.ReportProgress(0, String.Format("Открытие порта {0}...", _serialPort.PortName));
            if (!_serialPort.IsOpen)
                _serialPort.Open();
        }

        private void WriteConfigExchange(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            if (worker == null)
                throw new ArgumentNullException();

            if (UsbRfFlag)
            {
                USBRF_Prepare();
            }

            string msg;
            
            // The year byte is written first, and only for addresses built with the Since2018
            // algorithm.
            if (Address.DisplayNetworkAddress.AlgorithmVersion == Model.NetworkAddressConvertion.AlgorithmVersion.Since2018)
            {
                  msg = "Запись года выпуска счётчика";
                   AddMsgToLog(msg);
                   worker.ReportProgress(0, msg);
                  
                   var yearBytes = new byte[] { Address.DisplayNetworkAddress.Year };
                    var query = DisplayProtocol.WriteConfig(ConfigParameter.YearOfManufacture, yearBytes, UsbRfFlag);
                  Send(query, DisplayProtocol.IsAnswerOk, worker, e);
                   
                   AddMsgToLog("Записан год выпуска счётчика: " + Utils.ByteArrayToHexString(yearBytes));
                   AddSimpleMsgToLog("");
             } 
            msg = "Запись адреса локального радиомодуля в ОЗУ...";
            AddMsgToLog(msg);
            worker.ReportProgress(0, msg);

            Send(DisplayProtocol.WriteConfig(ConfigParameter.DisplayAddress, Address.DisplayNetworkAddress.ToByteArray(), UsbRfFlag),
                 DisplayProtocol.IsAnswerOk, worker, e);

            AddMsgToLog("Записан адрес: " + Utils.ByteArrayToHexString(Address.DisplayNetworkAddress.ToByteArray()));
            AddSimpleMsgToLog("");

            // UsbRF mode writes only the remote address. Optoport mode first writes the update
            // period and the sleep timeout, then the same remote address.
            if (UsbRfFlag)
            {
                msg = "Запись адреса удаленного радиомодуля в ОЗУ...";
                AddMsgToLog(msg);
                worker.ReportProgress(25, msg);

                Send(DisplayProtocol.WriteConfig(ConfigParameter.MeterAddress_01, Address.CounterNetworkAddress.ToByteArray(), UsbRfFlag),
                     DisplayProtocol.IsAnswerOk, worker, e);

                AddMsgToLog("Записан адрес: " + Utils.ByteArrayToHexString(Address.CounterNetworkAddress.ToByteArray()));
                AddSimpleMsgToLog("");
            }
            else
            {
                msg = "Запись периода обновления в ОЗУ...";
                AddMsgToLog(msg);
                worker.ReportProgress(10, msg);

                // BitConverter gives four bytes in host order. On a little-endian host, 10 becomes
                // 600000 = 0x000927C0, sent as C0 27 09 00. Values above 35791 overflow int and
                // wrap in the default unchecked context.
                Send(DisplayProtocol.WriteConfig(ConfigParameter.UpdatePeriod, BitConverter.GetBytes(UpdatePeriod*PeriodFactor), UsbRfFlag),
                     DisplayProtocol.IsAnswerOk, worker, e);

                AddMsgToLog("Записан период обновления данных: " + Utils.ByteArrayToHexString(BitConverter.GetBytes(UpdatePeriod * PeriodFactor)));
                AddSimpleMsgToLog("");
   
                msg = "Запись периода перехода в спящий режим в ОЗУ...";
                AddMsgToLog(msg);
                worker.ReportProgress(10, msg);

                // For example, 60 becomes 60000 = 0x0000EA60, which is sent as 60 EA 00 00 on a
                // little-endian host.
                Send(DisplayProtocol.WriteConfig(ConfigParameter.SleepTimeout, BitConverter.GetBytes(SleepTimeout*SleepFactor), UsbRfFlag),
                     DisplayProtocol.IsAnswerOk, worker, e);

                AddMsgToLog("Записан период перехода в спящий режим: " + Utils.ByteArrayToHexString(BitConverter.GetBytes(SleepTimeout * SleepFactor)));
                AddSimpleMsgToLog("");

                msg = "Запись адреса удаленного радиомодуля в ОЗУ...";
                AddMsgToLog(msg);
                worker.ReportProgress(25, msg);

                Send(DisplayProtocol.WriteConfig(ConfigParameter.MeterAddress_01, Address.CounterNetworkAddress.ToByteArray(), UsbRfFlag),
                     DisplayProtocol.IsAnswerOk, worker, e);

                AddMsgToLog("Записан адрес: " + Utils.ByteArrayToHexString(Address.CounterNetworkAddress.ToByteArray()));
                AddSimpleMsgToLog("");
            }
        }

        private byte[] SaveData()
        {
            return DisplayProtocol.SaveConfig(UsbRfFlag);
        }

        /// <summary>
        /// Saves the RAM configuration, then reads each value from Fram and compares it with the
        /// local value; any mismatch throws with a message and stops the check. UsbRF mode returns
        /// after the two addresses, because it never writes the period or the timeout.
        /// </summary>
        private void SaveConfigExchange(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            if (worker == null)
                throw new ArgumentNullException();

            if (UsbRfFlag)
            {
                USBRF_Prepare();
            }

            var msg = "Сохранение конфигурации в ПЗУ...";
            AddMsgToLog(msg);
            worker.ReportProgress(60, msg);

            Send(SaveData(), DisplayProtocol.IsAnswerOk, worker, e);

            msg = "Конфигурация успешно сохранена в ПЗУ";
            AddMsgToLog(msg);
            AddSimpleMsgToLog("");

            msg = "Проверка адреса локального радиомодуля в ПЗУ...";
            AddMsgToLog(msg);
            worker.ReportProgress(75, msg);

            var addressBytesLocal = Send(ReadData(ConfigParameter.DisplayAddress, MemoryPlace.Fram), DisplayProtocol.IsAnswerOk, worker, e);
            // Bytes 8 to 11 are logged only for a reply exactly 13 bytes long. Other replies
            // appear only in Send's raw hex dump.
            AddrToLogPrint("Прочитан адрес: ", addressBytesLocal, 13, 8);
            AddSimpleMsgToLog("");
            if (!DisplayProtocol.CheckDisplayAddress(addressBytesLocal, Address.DisplayNetworkAddress.ToByteArray()))
                throw new Exception("Локальный адрес сконфигурирован НЕВЕРНО!");

            msg = "Проверка адреса удаленного радиомодуля в ПЗУ...";
            AddMsgToLog(msg);
            worker.ReportProgress(85, msg);

            var addressBytesRemote = Send(ReadData(ConfigParameter.MeterAddress_01, MemoryPlace.Fram), DisplayProtocol.IsAnswerOk, worker, e);
            AddrToLogPrint("Прочитан адрес: ", addressBytesRemote, 13, 8);
            AddSimpleMsgToLog("");
            if (!DisplayProtocol.CheckCounterAddress(addressBytesRemote, Address.CounterNetworkAddress.ToByteArray()))
                throw new Exception("Удаленный адрес сконфигурирован НЕВЕРНО!");

            if (UsbRfFlag)
            {
                return;
            }

            msg = "Проверка периода обновления в ПЗУ...";
            AddMsgToLog(msg);
            worker.ReportProgress(85, msg);

            var updatePeriodBytes = Send(ReadData(ConfigParameter.UpdatePeriod, MemoryPlace.Fram), DisplayProtocol.IsAnswerOk, worker, e);
            AddrToLogPrint("Прочитан период: ", updatePeriodBytes, 13, 8);
            AddSimpleMsgToLog("");
            // The expected value is the same product WriteConfigExchange sent, so the factors must
            // stay the same in both places.
            if (!DisplayProtocol.CheckParamValue(updatePeriodBytes, UpdatePeriod * PeriodFactor))
                throw new Exception("Период обновления сконфигурирован НЕВЕРНО!");

            msg = "Проверка периода перехода в спящий режим в ПЗУ...";
            AddMsgToLog(msg);
            worker.ReportProgress(85, msg);

            var sleepTimeoutBytes = Send(ReadData(ConfigParameter.SleepTimeout, MemoryPlace.Fram), DisplayProtocol.IsAnswerOk, worker, e);
            AddrToLogPrint("Прочитан период перехода: ", sleepTimeoutBytes, 13, 8);
            AddSimpleMsgToLog("");
            if (!DisplayProtocol.CheckParamValue(sleepTimeoutBytes, SleepTimeout * SleepFactor))
                throw new Exception("Период перехода в спящий режим сконфигурирован НЕВЕРНО!");
        }

        /// <summary>
        /// Defaults to RAM, but every call here passes the place explicitly.
        /// </summary>
        private byte[] ReadData(ConfigParameter parameter, MemoryPlace place = MemoryPlace.Ram)
        {
            return DisplayProtocol.ReadConfigQuery(parameter, UsbRfFlag, place);
        }

        public ICommand ReadConfigCommand { get; private set; }

        /// <summary>
        /// Reads both addresses from RAM and from Fram, then the software version and RSSI.
        /// Optoport mode also reads the period and the timeout. The values are pushed into bound
        /// properties from the worker thread.
        /// </summary>
        private void ReadConfigExchange(object sender, DoWorkEventArgs e)
        {
            ConnectExchange(sender, e);

            var worker = sender as BackgroundWorker;
            if (worker == null)
                throw new ArgumentNullException();

            if (UsbRfFlag)
            {
                USBRF_Prepare();
            }

            var msg = "Чтение адреса локального радиомодуля из ОЗУ...";
            AddMsgToLog(msg);
            worker.ReportProgress(0, msg);

            var query = ReadData(ConfigParameter.DisplayAddress, MemoryPlace.Ram);
            var buffer = Send(query, DisplayProtocol.IsAnswerOk, worker, e);
            AddrToLogPrint("Прочитан адрес: ", buffer, 13, 8); 
            AddSimpleMsgToLog("");
            // The local address from RAM is parsed as a number, and its algorithm version is
            // detected from that value before both are handed to Address.
            uint LocaleDisplayAddress = (uint)DisplayProtocol.GetParamValue(buffer, 4);
            Model.NetworkAddressConvertion.AlgorithmVersion algorithmVersion = Model.NetworkAddressConvertion.NetworkAddressBuilder.AnalyseAlgorithmVersion(LocaleDisplayAddress);
            Address.SetCounterAddress(LocaleDisplayAddress, algorithmVersion);
            

            msg = "Чтение адреса удаленного радиомодуля из ОЗУ...";
            AddMsgToLog(msg);
            worker.ReportProgress(25, msg);

            // The remaining address reads are only logged and do not change Address.
            query = ReadData(ConfigParameter.MeterAddress_01, MemoryPlace.Ram);
            buffer = Send(query, DisplayProtocol.IsAnswerOk, worker, e);
            AddrToLogPrint("Прочитан адрес: ", buffer, 13, 8);
            AddSimpleMsgToLog("");

            msg = "Чтение адреса локального радиомодуля из ПЗУ...";
            AddMsgToLog(msg);
            worker.ReportProgress(50, msg);

            query = ReadData(ConfigParameter.DisplayAddress, MemoryPlace.Fram);
            buffer = Send(query, DisplayProtocol.IsAnswerOk, worker, e);
            AddrToLogPrint("Прочитан адрес: ", buffer, 13, 8); 
            AddSimpleMsgToLog("");

            msg = "Чтение адреса удаленного радиомодуля из ПЗУ...";
            AddMsgToLog(msg);
            worker.ReportProgress(75, msg);

            query = ReadData(ConfigParameter.MeterAddress_01, MemoryPlace.Fram);
            buffer = Send(query, DisplayProtocol.IsAnswerOk, worker, e);
            AddrToLogPrint("Прочитан адрес: ", buffer, 13, 8);

            AddSimpleMsgToLog("");

            msg = "Чтение версии ПО...";
            AddMsgToLog(msg);
            worker.ReportProgress(85, msg);

            query = DisplayProtocol.ReadSoftwareVersionQuery();
            buffer = Send(query, DisplayProtocol.IsAnswerOk, worker, e);
            // The parsed version and noise level are stored in bound properties, so the view shows
            // them without any extra step.
            SoftwareVersion = DisplayProtocol.GetSoftwareVersion(buffer);
            AddSimpleMsgToLog(String.Format("Версия ПО: {0}", SoftwareVersion));

            AddSimpleMsgToLog("");

            msg = "Чтение уровня шума...";
            AddMsgToLog(msg);
            worker.ReportProgress(95, msg);

            query = DisplayProtocol.ReadRSSIQuery();
            buffer = Send(query, DisplayProtocol.IsAnswerOk, worker, e);
            RSSI = DisplayProtocol.GetRSSI(buffer);
            AddSimpleMsgToLog(String.Format("Уровень шума: {0}", RSSI));
            AddSimpleMsgToLog("");

            if (!UsbRfFlag)
            {
                msg = "Чтение периода обновления данных...";
                AddMsgToLog(msg);
                worker.ReportProgress(97, msg);

                query = ReadData(ConfigParameter.UpdatePeriod, MemoryPlace.Ram);
                buffer = Send(query, DisplayProtocol.IsAnswerOk, worker, e);
                // Integer division drops any remainder. For example, a read value of 650000 gives
                // 10, the same as 600000.
                UpdatePeriod = DisplayProtocol.GetParamValue(buffer, 4) / PeriodFactor;
                AddSimpleMsgToLog(String.Format("Прочитан период: {0}", UpdatePeriod));
                AddSimpleMsgToLog("");

                msg = "Чтение периода перехода в спящий режим...";
                AddMsgToLog(msg);
                worker.ReportProgress(97, msg);

                query = ReadData(ConfigParameter.SleepTimeout, MemoryPlace.Ram);
                buffer = Send(query, DisplayProtocol.IsAnswerOk, worker, e);
                SleepTimeout = DisplayProtocol.GetParamValue(buffer, 4) / SleepFactor;
                AddSimpleMsgToLog(String.Format("Прочитан период перехода: {0}", SleepTimeout));
                AddSimpleMsgToLog("");
            }
        }

        private void RestartDisplayExchange(object sender, DoWorkEventArgs e)
        {
            ConnectExchange(sender, e);
            RestartExchange(sender, e);
        }

        private void RestartExchange(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            if (worker == null)
                throw new ArgumentNullException();

            if (UsbRfFlag)
            {
                USBRF_Prepare();
            }
 
            AddMsgToLog("Перезагрузка...");
            worker.ReportProgress(0, "Перезагрузка...");

            // Any reply is accepted, so the first data received ends the wait. If nothing arrives
            // in CountRetry attempts, Send throws "no reply".
            Send(DisplayProtocol.Restart(), reply=>true, worker, e);
        }

        private void AddrToLogPrint(String hdr, byte[] reply, int len, int ix)
        {
            // With len 13 and ix 8, the four bytes read (indices 8 to 11) are always inside the
            // reply.
            if (reply.Length != len) return;
            var c = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                c[i] = reply[ix + i];
            }
            AddMsgToLog(hdr + Utils.ByteArrayToHexString(c));
        }

        private void AddMsgToLog(String msg)
        {
            // Once the log passes 8192 characters it is cleared before the new line is added, so
            // Result stays near that size. Each append goes through the setter and notifies the
            // view.
            if (!string.IsNullOrEmpty(Result) && Result.Length > 8192)
            {
                Result = String.Empty;
            }
             Result += string.Format("{0} {1}{2}{3}", GetTimeStamp(), "  ", msg, Environment.NewLine);
        }

        private String GetTimeStamp()
        {
            var now = DateTime.Now;
            // Milliseconds are not zero-padded, so 5 ms prints as ".5" rather than ".005".
            return now.ToLongTimeString() + "." + now.Millisecond;
        }

        private void AddSimpleMsgToLog(string msg)
        {
            // Adds no timestamp. It is used for value lines and for blank separator lines.
            Result += string.Format("{0}{1}", msg, Environment.NewLine);
        }

        public ICommand RestartDisplayCommand { get; private set; }

        public ICommand CloseSerialChannelCommand { get; private set; }

        protected override void OnRequestClose(object arg)
        {
            // Only settings are saved here; the port is not touched.
            SaveSettings();
        }

        private void SaveSettings()
        {
            // Writing UsbRfFlag stores the connection mode, because reading UsbRfFlag back selects
            // UsbRF or Optoport.
            Settings.Default.UsbRfFlag = UsbRfFlag;
            Settings.Default.DisplayAddress = Address.ViewAddress;
            Settings.Default.DisplayType = (Int32)Address.DisplayType;
            Settings.Default.CounterType = (Int32)Address.CounterType;
            Settings.Default.CountRetry = CountRetry;
            Settings.Default.PortName = PortName;
            Settings.Default.TimeoutAnswer = TimeoutAnswer;
            Settings.Default.Save();
        }

        /// <summary>
        /// Runs from the constructor after InitSerialPort. Setting UsbRfFlag goes through
        /// ConnectionMode and raises both change notifications.
        /// </summary>
        private void LoadSettings()
        {
            UsbRfFlag = Settings.Default.UsbRfFlag;
            Address.DisplayType = (DisplayType)Settings.Default.DisplayType;
            Address.ViewAddress = Settings.Default.DisplayAddress;

            CountRetry = Settings.Default.CountRetry;
            // SerialPort rejects a null or empty PortName with ArgumentException, so such a saved
            // value makes the constructor throw.
            PortName = Settings.Default.PortName;
            TimeoutAnswer = Settings.Default.TimeoutAnswer;
        }
    }

   
}
