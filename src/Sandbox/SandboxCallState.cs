namespace Sandbox
{
    // Управляет состоянием вызовов Sandbox для корректной остановки
    class SandboxCallState
    {
        /// <summary>
        /// Counts of calls into the sandbox and of callbacks now running; each is guarded by _guard
        /// and never goes below 0.
        /// </summary>
        private int _callingSandbox;
        private int _inCallback;
        private bool _stoping;
        private object _guard;

        public SandboxCallState()
        {
            _guard = new object();
        }

        // Попытка об'явить об НАЧАЛЕ вызова на методы sandbox.
        private bool TryCallSanbox()
        { // Если возвращает false - то sandbox останавливается, вызывать его методы нельзя
            lock(_guard)
            {
                // Once stopping starts it is never cleared, so every later call is refused.
                if(_stoping)
                    return false;

                _callingSandbox++;
                return true;
            }
        }

        // Об'явить об ОКОНЧАНИИ вызова на методы sandbox.
        private void ExitSandboxCall()
        {
            lock(_guard)
            {
                // An exit with no matching entry is ignored, so the count cannot go negative.
                if(_callingSandbox > 0)
                    _callingSandbox--;
            }
        }

        // Попытка войти в callback
        private bool TryEnterCallback()
        { // Если возвращает false - то sandbox останавливается и callback должен сразу завершиться
            lock(_guard)
            {
                if(_stoping)
                    return false;

                _inCallback++;
                return true;
            }
        }

        // Покинуть callback
        private void ExitCallback()
        {
            lock(_guard)
            {
                if(_inCallback > 0)
                    _inCallback--;
            }
        }

        // Попытка об'явить об НАЧАЛЕ процесса остановки sandbox'а
        private bool TryBeginStopPhase()
        { // Если возвращает false - то есть незавершенные вызовы или callback'и
            lock(_guard)
            {
                // Stop may begin only when no call and no callback is in progress; after that both
                // Try methods return false.
                if(_callingSandbox > 0)
                    return false;

                if(_inCallback > 0)
                    return false;

                _stoping = true;
                return true;
            }
        }
    }
}
