/*
 * Waits for a device reply on an open SerialPort by attaching a short-lived watcher to its
 * DataReceived event. The watcher wakes on each arrival or every 30 ms. It checks the deadline,
 * taken from the port's ReadTimeout, and the cancel callback, then adds all available bytes to a
 * buffer. It stops once checkHandler accepts the buffer. Disposing the watcher detaches the
 * handler, so each wait gets its own subscription.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;

namespace RCD.Model
{
    public static class SerialPortExtensions
    {
        public static byte[] WaitForReply(this SerialPort port, Func<byte[], bool> checkHandler, Func<bool> cancelHandler)
        {
            if (port == null) throw new ArgumentNullException("port");
            byte[] data;
            // The using block detaches the handler even when the wait ends with a timeout or
            // cancel exception.
            using (var watcher = new SerialPortWatcher(port))
            {
                data = watcher.WaitForReply(checkHandler, port.ReadTimeout, cancelHandler);
            }
            return data;
        }
    }

    internal class SerialPortWatcher : IDisposable
    {
        private const int PollMs = 30;

        private SerialPort _port;

        private AutoResetEvent _dataArrived = new AutoResetEvent(false);

        public SerialPortWatcher(SerialPort port)
        {
            if (port == null) throw new ArgumentNullException("port");
            _port = port;
            _port.DataReceived += port_DataReceived;
        }

        public void Dispose()
        {
            if (_port != null)
            {
                _port.DataReceived -= port_DataReceived;
                _port = null;
            }
            if (_dataArrived == null) return;

            _dataArrived.Dispose();
            _dataArrived = null;
        }

        private void port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // A local copy is used because the event is raised on another thread and Dispose may
            // set the field to null meanwhile.
            var dataArrived = _dataArrived;
            if (dataArrived == null) return;
            try
            {
                dataArrived.Set();
            }
            catch (ObjectDisposedException)
            {
                // The watcher was disposed while this event was in flight; nobody is waiting.
            }
        }

        public byte[] WaitForReply(Func<byte[], bool> checkHandler, int millisecondsTimeout, Func<bool> cancelHandler)
        {
            if (checkHandler == null) throw new ArgumentNullException("checkHandler");
            if (millisecondsTimeout < 0) throw new ArgumentOutOfRangeException("millisecondsTimeout");
            if (_port == null) throw new InvalidOperationException("SerialPortWatcher has been disposed");
            if (!_port.IsOpen) throw new InvalidOperationException("Port is closed");

            // The deadline is fixed at the start and is not extended when data arrives. With 1000
            // ms, a slowly growing reply still times out at 1000 ms.
            var dtTimeout = DateTime.Now.AddMilliseconds(millisecondsTimeout);
            var resultList = new List<byte>();

            do
            {
                // Returns on a signal or after PollMs, so cancel and the deadline are checked even
                // when the line is silent.
                WaitForSignal();

                // The deadline is checked before reading, so bytes that arrive just before it are
                // discarded with the timeout.
                if (DateTime.Now >= dtTimeout)
                    throw new TimeoutException(String.Format("Timed out waiting for data from port {0}", _port.PortName));

                if (cancelHandler != null && cancelHandler())
                {
                    throw new CancelWaitException();
                }

                // After a poll timeout this can be zero, and checkHandler then sees the same
                // buffer again.
                var count = _port.BytesToRead;
                var arrIn = new byte[count];
                _port.Read(arrIn, 0, count);
                resultList.AddRange(arrIn);

            } while (!checkHandler(resultList.ToArray()));
            return resultList.ToArray();
        }

        [DebuggerNonUserCode]
        private void WaitForSignal()
        {
            try
            {
                _dataArrived.WaitOne(PollMs);
            }
            catch (TimeoutException ex)
            {
            }

        }
    }

}
