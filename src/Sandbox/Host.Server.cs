namespace Sandbox
{
    using System;

    using Thread.Utils;

    /// <summary>
    /// The rest of the host: starting the sandbox server with its plug-ins, stopping it, and
    /// reporting its failures.
    /// </summary>
    public partial class Host
    {
        /// <summary>
        /// Creates the sandbox server, subscribes its eight events, notes its process and module,
        /// and has it load the driver plug-ins from the path.
        /// </summary>
        private void LoadPlugins(string PluginsPath)
        {
            var server = new OPCSandboxLib.OPCSandBoxServer();
            server.GetObjectOPCTag += FSandboxServer_GetObjectOPCTag;
            server.OnChangePropertyData += FSandboxServer_OnChangePropertyData;
            server.OnChangePropertyDataEx += OnChangePropertyDataEx;
            server.OnCommandsResults += FSandboxServer_OnCommandsResults;
            server.OnDiagnosticEvent += FSandboxServer_OnDiagnosticEvent;
            server.OnMeasures += FSandboxServer_OnMeasures;
            server.OnObjectEvents += FSandboxServer_OnObjectEvents;
            server.SaveReadData += FSandboxServer_SaveReadData;
            _sandboxProcessID = server.ProcessID;
            _sandboxModule = GetSandboxModuleName(server);
            server.LoadPlugins(PluginsPath, _addressSpace.Dictionary);
            FSandboxServer = server;
        }

        /// <summary>
        /// Stops the watchdog and the property writes (a write in flight ends first), then destroys
        /// the objects in the sandbox.
        /// </summary>
        public void Stop()
        {
            _stoped = true;
            _sandboxWatcherTimer?.Dispose();
            _canStop.WaitOne();
            if (_addressSpace != null)
            {
                _addressSpace.ObjectCreated -= AddressSpaceOnObjectCreated;
            }
            lock (_guard)
            {
                DestroyObjects();
            }
        }

        private void RaiseSandboxRefusedEvent(SelfDiagnosticCode code, string module, string message, Object sandboxObject)
        {
            _logger.Error("Песочница {0}: {1} в модуле {2}: {3}", _channelDescription, code, module, message);
            new DiagnosticEventArgs(code, module, message, sandboxObject?.OPCBaseObject).Raise(this, ref SandboxRefused);
        }
    }
}
