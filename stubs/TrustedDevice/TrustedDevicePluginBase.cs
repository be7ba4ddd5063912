// Stand-in for the agent's plug-in base class: the agent host can't be had here.
using System;
using System.Runtime.CompilerServices;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.TrustedDevice.Common.Enums;

namespace Torritix.TrustedDevice.Common
{
    /// <summary>
    ///     What the agent gives every plug-in: identity, log, state and exception reports.
    /// </summary>
    public abstract class TrustedDevicePluginBase
    {
        private readonly Action<Exception> _exceptionHandler;
        private string _function;

        protected TrustedDevicePluginBase(IAgent agent, Guid pluginGuid, ILogHelper logHelper, string logId,
            Action<Exception> exceptionHandler)
        {
            PluginGuid = pluginGuid;
            LogHelper = logHelper ?? new LogHelper(logId);
            _exceptionHandler = exceptionHandler;
        }

        public Guid PluginGuid { get; }

        public AgentPluginInfo PluginInfo { get; protected set; }

        public ILogHelper LogHelper { get; protected set; }

        public ManagerState ManagerState { get; private set; }

        public abstract void InitializePlugin();

        /// <summary>
        ///     Runs the function; what it throws is reported, then handed to the handler when one is given.
        /// </summary>
        protected void InvokeFunction(Action function, Action<Exception> exceptionHandler)
        {
            try
            {
                function();
            }
            catch (Exception exc)
            {
                RaiseException(exc);
                exceptionHandler?.Invoke(exc);
            }
        }

        protected void SetManagerState(ManagerState state)
        {
            ManagerState = state;
            LogHelper.LogInfo("Manager state: " + state);
        }

        /// <summary>
        ///     Remembers the calling method, so that the next report names it.
        /// </summary>
        protected void ExceptionHandlerSetup([CallerMemberName] string function = null)
        {
            _function = function;
        }

        protected void RaiseException(Exception exception)
        {
            RaiseException(exception.Message, exception);
        }

        protected void RaiseException(string message, Exception exception)
        {
            LogHelper.LogError(_function + ": " + message, exception);
            _exceptionHandler?.Invoke(exception);
        }
    }
}
