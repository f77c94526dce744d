/*
 * Base for classes that report problems: OutError, OutWarning and OutInfo prefix a message with
 * object or property text from OutToString, log it when enabled, and return the same text so
 * callers can reuse it. ThrowTALSATORError logs an error and raises the Error event required by
 * Grid.IError.
 */
using System;
using NLog;

namespace TalriVex.Internal
{
    public class General : Grid.IError
    {
        public event EventHandler<Grid.ErrorArgs> Error;

        protected void OnError(object sender, Grid.ErrorArgs e)
        {
            // Copying to a local avoids a race where the last subscriber detaches between the null
            // check and the call.
            var handler = Error;
            if (handler != null)
                handler(sender, e);
        }

        internal string OutError(string error)
        {
            if (_enableLog)
                _log.Error(error);

            return error;
        }

        internal string OutError(string error, Grid.IObject obj)
        {
            return OutError(OutToString.Object(obj) + error);
        }

        internal string OutError(string error, Grid.IProperty prop)
        {
            return OutError(OutToString.Property(prop) + error);
        }

        internal string OutWarning(string error)
        {
            // Warnings and info need both _enableLog and _FULL_LOG, while errors need only
            // _enableLog.
            if (_enableLog && _FULL_LOG)
                _log.Warn(error);

            return error;
        }

        internal string OutWarning(string error, Grid.IObject obj)
        {
            return OutWarning(OutToString.Object(obj) + error);
        }

        internal string OutInfo(string error)
        {
            if (_enableLog && _FULL_LOG)
                _log.Info(error);

            return error;
        }

        protected void ThrowTALSATORError(Exception e, string c)
        {
            try
            {
                OutError(c);
                OnError(this, new Grid.ErrorArgs(e, c));
            }
            catch (Exception err)
            {
                // An exception thrown by a subscriber is caught and logged here, so it does not
                // reach the caller.
                if (_enableLog)
                    _log.Error("Не удалось обработать событие Error: " + Grid.ErrorHelper.ExceptionAsText(err));
            }
        }

        protected readonly bool _enableLog = false;
        protected readonly bool _FULL_LOG = true;

        protected readonly Logger _log = LogManager.GetCurrentClassLogger();
    }
}
