/*
 * Runs caller-supplied work on a BackgroundWorker that starts in the constructor. Progress reports
 * go to Status and Progress. On completion the caller's handler runs first. The view then closes
 * on success, or the error message is added to ErrorList, which drives the error flags and
 * visibility. A close request detaches the handlers and asks the worker to cancel.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace RCD.ViewModel
{
    internal class CommunicationViewModel : ClosedViewModel
    {

        private readonly RunWorkerCompletedEventHandler _onComplete;
        private readonly BackgroundWorker _threadExchange = new BackgroundWorker();
        private string _errorInfo = string.Empty;

        public CommunicationViewModel(DoWorkEventHandler work, RunWorkerCompletedEventHandler onComplete)
        {
            _threadExchange.WorkerSupportsCancellation = true;
            _threadExchange.WorkerReportsProgress = true;
            _threadExchange.DoWork += work;
            _threadExchange.ProgressChanged += ProgressChanged;
            _threadExchange.RunWorkerCompleted += ExchangeCompleted;
            _onComplete = onComplete;
            // Work begins at construction, before any view has bound to this object.
            _threadExchange.RunWorkerAsync();
        }

        private void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // UserState is cast to string, so reporting a non-string state throws here.
            Status = (string)e.UserState;
            Progress = e.ProgressPercentage;
            RaisePropertyChanged(() => Status);
            RaisePropertyChanged(() => Progress);
        }

        private void ExchangeCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The caller gets the result before the view decides to close or show the error.
            _onComplete(sender, e);
            if (e.Error != null)
            {
                // Messages are joined with no separator.
                ErrorList += e.Error.Message;
                return;
            }
            // The view closes only on success, so failures stay visible.
            CloseView();

        }

        protected override void OnRequestClose(object arg)
        {
            // The handlers are removed before cancelling, so a later completion neither calls
            // _onComplete nor closes the view.
            _threadExchange.ProgressChanged -= ProgressChanged;
            _threadExchange.RunWorkerCompleted -= ExchangeCompleted;
            _threadExchange.CancelAsync();
            base.OnRequestClose(arg);
        }

        protected override bool CanClose(object arg)
        {
            // Returns false once cancellation has been requested.
            return !(_threadExchange.CancellationPending);
        }

        public string Status { get; private set; }
        public double Progress { get; private set; }

        public string ErrorList
        {
            get { return _errorInfo; }
            // Failed, ResultError and ErrorListVisibility are all derived from _errorInfo, so each
            // is announced on every change.
            set { 
                _errorInfo = value;
                RaisePropertyChanged(() => Failed);
                RaisePropertyChanged(() => ErrorList);
                RaisePropertyChanged(() => ResultError);
                RaisePropertyChanged(() => ErrorListVisibility);
            }
        }

        public Visibility ErrorListVisibility
        {
            get
            {
                return string.IsNullOrEmpty(_errorInfo) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public bool Failed => ResultError;

        public bool ResultError => !(string.IsNullOrEmpty(_errorInfo));

    }

}
