/*
 * Holds the state of a dialog for picking a device address and its display and counter types. An
 * address arrives either from SetCounterAddress, which decodes a raw network address, or through
 * the ViewAddress setter, which checks it as a serial number and derives CounterType from the
 * device info. Setting CounterType to ctS05 forces DisplayType to dtGeneral. SetAddressCommand
 * executes only when all three values are valid; it then sets DeviceSelected and calls CloseView.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using VELRENIA.Model;
using VELRENIA.RCD.Model.NetworkAddressConvertion;
using RCD.Model;
using RCD.ViewModel;
using VELRENIA.Utils;
using DisplayType = VELRENIA.RCD.Model.DisplayType;

namespace VELRENIA.RCD.ViewModel
{
    public class DisplayAddressViewModel : ClosedViewModel
    {
        private DisplayType _displayType;
        private CounterType _counterType;
        private string _viewAddress;
        private ICommand _setAddressCommand;
        /// <summary>
        /// Includes Unknown and is exposed read-only through AcceptedCounterTypes.
        /// </summary>
        private readonly IEnumerable<CounterType> _acceptedCounterTypes = new List<CounterType>
        {
            CounterType.Unknown,
            CounterType.ctS04,
            CounterType.ctS05,
            CounterType.ctS07
        };


        public void SetCounterAddress(uint rawNetworkAddress, VELRENIA.RCD.Model.NetworkAddressConvertion.AlgorithmVersion versionOfNetworkAddress)
        {
			NetworkAddressBuilder address = new NetworkAddressBuilder(versionOfNetworkAddress, rawNetworkAddress);
            ViewAddress = address.GetSerialNumber();
            DisplayType = address.DisplayType;


            CounterType = address.CounterType;
        }

        public bool CanSetAddress()
        {
            var hasCounterType = CounterType != CounterType.Unknown;
            var hasDisplayType = DisplayType != DisplayType.None;
            // Serves as the command's can-execute check, so an Unknown counter, a None display or
            // an invalid serial disables the command.
            return hasCounterType && hasDisplayType && IsSerialNumber;
        }

        private void SetAddress()
        {
            // The only place DeviceSelected becomes true, since its setter is private.
            DeviceSelected = true;
            CloseView();
        }

        #region Public Properties

        /// <summary>
        /// Gets the SetAddressCommand.
        /// </summary>
        public ICommand SetAddressCommand
        {
            // Created on first read and reused afterwards.
            get { return _setAddressCommand ?? (_setAddressCommand = new RelayCommand(SetAddress, CanSetAddress)); }
        }


        public string ViewAddress
        {
            get { return _viewAddress; }
            set
            {
                _viewAddress = value;
                RaisePropertyChanged(() => ViewAddress);
                // IsSerialNumber is computed from ViewAddress, so it changes with every
                // assignment.
                RaisePropertyChanged(() => IsSerialNumber);

                // An invalid serial leaves CounterType at its previous value.
                if (!IsSerialNumber) return;

                // Unrecognised device ids map to Unknown, which disables SetAddressCommand.
                switch (HopeToDevice.GetDeviceInfo(ViewAddress).DeviceType)
                {
                    case Consts.VALNEVIA_S_04ID:
                        CounterType = CounterType.ctS04;
                        break;
                    case Consts.VALNEVIA_S_05ID:
                        CounterType = CounterType.ctS05;
                        break;
                    case Consts.VALNEVIA_S_07ID:
                        CounterType = CounterType.ctS07;
                        break;
                    default:
                        CounterType = CounterType.Unknown;
                        break;
                }
            }
        }

        public CounterType CounterType
        {
            get { return _counterType; }
            set
            {
                _counterType = value;
                RaisePropertyChanged(() => CounterType);
                // Only ctS05 forces a display type; other values leave DisplayType unchanged.
                if (CounterType == CounterType.ctS05)
                {
                    DisplayType = DisplayType.dtGeneral;
                }
            }
        }

        public DisplayType DisplayType
        {
            get { return _displayType; }
            set
            {
                _displayType = value;
			    // A value cast from an integer that has no named member falls back to dtGeneral
			    // before listeners are notified.
			    if (!System.Enum.IsDefined(typeof(DisplayType), _displayType))
			    {
                    _displayType = DisplayType.dtGeneral;
			    }
                RaisePropertyChanged(() => DisplayType);
            }
        }


        public IEnumerable<CounterType> AcceptedCounterTypes
        {
            get { return _acceptedCounterTypes; }
        }

        public NetworkAddressBuilder DisplayNetworkAddress
        {
            get
            {
	            // Both address getters rebuild the result from the current ViewAddress,
	            // DisplayType and CounterType on every read, so nothing is cached.
	            var version = NetworkAddressBuilder.AnalyseAlgorithmVersion(ViewAddress);
            	var networkAddress = NetworkAddressBuilder.GetNetworkAddressBySerialNumber(ViewAddress);

                return NetworkAddressBuilder.CreateDisplayNetworkAddress(version, networkAddress, DisplayType, CounterType);
            }
        }

        public NetworkAddressBuilder CounterNetworkAddress
        {
            get
            {
	            var version = NetworkAddressBuilder.AnalyseAlgorithmVersion(ViewAddress);
				var networkAddress = NetworkAddressBuilder.GetNetworkAddressBySerialNumber(ViewAddress);
                                
                return NetworkAddressBuilder.CreateCounterNetworkAddress(version, networkAddress, DisplayType, CounterType);
            }
        }

        public bool DeviceSelected { get; private set; }

        public bool IsSerialNumber
        {
            get
            {
	            // The algorithm version is detected from the string itself and then used to
	            // validate that same string.
	            return NetworkAddressBuilder.CheckSerialNumber(NetworkAddressBuilder.AnalyseAlgorithmVersion(_viewAddress), ViewAddress);
            }
        }

        private string RealDisplayAddress
        {
            // For a valid serial, the first six characters are dropped; otherwise the text is
            // returned unchanged.
            get { return IsSerialNumber ? ViewAddress.Substring(6) : ViewAddress; }
        }
        #endregion // Public Properties
    }
}
