using System;
using System.IO.Ports;

namespace RCD.Model
{
    /// <summary>
    /// Class opens com port and provides methods to communicate
    /// </summary>
    internal class ComPort
    {
        private readonly SerialPort _serialPort = new SerialPort();

        /// <summary>
        /// Default constructor for COM port
        /// </summary>
        public ComPort()
        {
            // The defaults are 9600 baud, 8N1, with RTS and DTR raised.
            _serialPort.PortName = "COM1";
            _serialPort.BaudRate = 9600;
            _serialPort.WriteTimeout = 100;
            _serialPort.ReadTimeout = 1000;
            CountRetry = 3;

            _serialPort.StopBits = StopBits.One;
            _serialPort.Parity = Parity.None;
            _serialPort.DataBits = 8;
            _serialPort.RtsEnable = true;
            _serialPort.DtrEnable = true;
        }

        /// <summary>
        /// Initialize port name
        /// </summary>
        /// <param name="portName"></param>
        public ComPort(String portName) : this()
        {
            _serialPort.PortName = portName;
        }

        /// <summary>
        /// Open COM port for communication
        /// </summary>
        public void Open()
        {
            _serialPort.Open();
        }

        /// <summary>
        /// Check if port opened
        /// </summary>
        /// <returns></returns>
        public bool IsOpen()
        {
            return _serialPort.IsOpen;
        }

        /// <summary>
        /// Write array of bytes to COM port synchronously.
        /// Retry limes depends on "countRetry" value. 
        /// The property "timeoutAnswer" indicates timeout to wait reply 
        /// </summary>
        /// <param name="query">Array of bytes to write</param>
        /// <param name="checkHandler"></param>
        /// <param name="cancelHandler"></param>
        /// <exception cref="TimeoutException">Operation is timed out</exception>
        /// <exception cref="InvalidOperationException">No answer</exception>
        /// <returns>Array of bytes if it was answer</returns>
        public byte[] SendSync(Byte[] query, Func<byte[], bool> checkHandler, Func<bool> cancelHandler)
        {
            // Declared outside the loop so the check after it can see how many attempts ran.
            int retry;
            byte[] result = null;

            // Each attempt resends the whole query and waits up to TimeoutAnswer for a reply. Only
            // timeouts are retried. CancelWaitException and any other error leave at once.
            for (retry = 0; retry < CountRetry; retry++)
            {
                try
                {
                    _serialPort.Write(query, 0, query.Length);
                    result = _serialPort.WaitForReply(checkHandler, cancelHandler);
                }
                catch (TimeoutException ex)
                {
                    continue;
                }

                // Reached only when checkHandler accepted the reply.
                break;
            }
            // True only when every attempt timed out. With CountRetry 0 the loop never runs and
            // this throws at once.
            if (retry == CountRetry) throw new InvalidOperationException("No answer");
            return result;
        }

        public void Close()
        {
            _serialPort.Close();
        }

        /// <summary>
        /// Property to manage port name
        /// </summary>
        public String PortName
        {
            get { return _serialPort.PortName; }
            set { _serialPort.PortName = value; }
        }

        /// <summary>
        /// Available com ports of current device
        /// </summary>
        public static string[] PortNames
        {
            get { return SerialPort.GetPortNames(); }
        }

        /// <summary>
        /// Property to manage port baud rate
        /// </summary>
        public BaudRates BaudRate
        {
            // The enum is cast straight to the baud rate, so its numeric values must be the rates
            // themselves.
            get { return (BaudRates)_serialPort.BaudRate; }
            set
            {
                _serialPort.BaudRate = (Int32)value;
            }
        }

        /// <summary>
        ///  The timeout for getting answer
        /// </summary>
        public int TimeoutAnswer
        {
            // This is the read timeout that WaitForReply uses as the deadline for the whole reply.
            // Negative values make WaitForReply throw.
            set { _serialPort.ReadTimeout = value; }
            get { return _serialPort.ReadTimeout; }

        }

        /// <summary>
        /// Count of retrying query during answer gets timeout.
        /// </summary>
        public byte CountRetry { set; get; }
    }
}
