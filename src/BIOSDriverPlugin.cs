/*
 * Exposes BIOS measurement and BIOS image capture to the agent as a plugin, and hands both to an
 * IBiosDriverLogic instance. Dependencies either come in through the second constructor or are
 * built with defaults in InitializePlugin. When only the agent is supplied, InitializePlugin must
 * run before either public method. Each public method calls ExceptionHandlerSetup, passes its
 * arguments unchanged to the logic object, reports failures through RaiseException, and rethrows
 * only the exception types it catches by name.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using DCF.Common;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.TrustedDevice.Agent.Plugin.BIOSDriver.Interfaces;
using Torritix.TrustedDevice.Common;
using Torritix.TrustedDevice.Common.DataObjects;
using Torritix.TrustedDevice.Common.Enums;
using Torritix.TrustedDevice.Common.Exceptions;
using Torritix.TrustedDevice.Common.Interfaces;
using Torritix.TrustedDevice.TorritixBVInterface;
using Torritix.TrustedDevice.TorritixBVInterface.Interfaces;

namespace Torritix.TrustedDevice.Agent.Plugin.BIOSDriver
{
    [PluginInfo(Name = PluginName, Version = PluginVersion, Id = PluginId)]
    public class BiosDriverPlugin : TrustedDevicePluginBase, IBiosDriverPlugin
    {
        #region "Plugin Attributes"

        /// <summary>
        /// Null until InitializePlugin runs unless injected; a call made before then fails on this
        /// null reference and lands in the generic catch of the public methods.
        /// </summary>
        private IBiosDriverLogic _coreLogic;
        private IDriver _biosMeasurement;
        private IBiosAbstractLayer _biosAbstractLayer;

        /// <summary>
        ///     Defines plugin's friendly name
        /// </summary>
        public const string PluginName = "BIOS Driver Plugin";

        /// <summary>
        ///     Defines plugin's Version
        /// </summary>
        public const string PluginVersion = "1.0";

        /// <summary>
        ///     Defines plugin's guid
        /// </summary>
        public const string PluginId = "31B5BCC0-9CC5-4C25-8451-BBCFB83DA8E1";

        public const string PluginLogId = "BIOSDRVR";


        public BiosDriverPlugin(IAgent agent)
            : base(agent, new Guid(PluginId), null, PluginLogId, null)
        {
            // The assembly's file version becomes PluginVersion in the info record, while the
            // constant PluginVersion is reported as PluginApiVersion.
            string fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

            PluginInfo = new AgentPluginInfo
            {
                PluginName = PluginName,
                PluginGuid = PluginGuid,
                PluginVersion = fileVersion,
                PluginApiVersion = PluginVersion,
                PluginDescription = Resources.PluginDescriptionBIOSDriver,
                PluginState = Resources.ManagerStateActive,
                PoliciesEnforced = true,
                PluginEnabled = true
            };
        }

        /// <summary>
        /// Chains to the agent-only constructor first, so PluginInfo is filled before the injected
        /// collaborators are stored; any of them may be null and is then replaced in
        /// InitializePlugin.
        /// </summary>
        public BiosDriverPlugin(IAgent agent, ILogHelper logHelper, IBiosDriverLogic coreLogic,
            IDriver biosMeasurement, IBiosAbstractLayer biosAbstractLayer)
            : this(agent)
        {
            LogHelper = logHelper;
            _coreLogic = coreLogic;
            _biosMeasurement = biosMeasurement;
            _biosAbstractLayer = biosAbstractLayer;
        }

        #endregion

        #region "IFrameworkPlugin interface functions implementation"

        /// <summary>
        ///     Initializes the plugin. A place to setup all handlers and perform other initialization routines
        ///     This is the first call made to the plugin.
        /// </summary>
        public override void InitializePlugin()
        {
            InvokeFunction(() =>
            {
                LogHelper.LogDebug("InitializePlugin - (begin)");

                // Each ?? keeps an injected collaborator and builds a default only when none was
                // given. The driver and the abstract layer are set up first because
                // BiosDriverLogic rejects null for either with ArgumentNullException.
                _biosMeasurement = _biosMeasurement ?? new Driver();

                _biosAbstractLayer = _biosAbstractLayer ?? new BiosAbstractLayer(LogHelper);

                _coreLogic = _coreLogic ?? new BiosDriverLogic(LogHelper, _biosMeasurement, _biosAbstractLayer);

                // change plugin state to active during init
                SetManagerState(ManagerState.ManagerStateActive);

                LogHelper.LogDebug("InitializePlugin - (end)");
            }, null);
        }

        #endregion

        /// <inheritdoc />
        [ExceptionHandling]
        [ExceptionHandling(ThrownException = typeof(ArgumentNullException), UnitTestGeneratedException = typeof(ArgumentNullException))]
        [ExceptionHandling(ThrownException = typeof(DriverErrorException), 
                           UnitTestGeneratedException = typeof(DriverErrorException))]
        public BiosResultsList GetBiosResults(IBiosInformationResponseList biosInfoRspList, string imageId,
            string biosVersion, string serviceTag, string hardwareId, string additionalAuthData, string pem, string nonce)
        {
            // Stays null when the generic catch handles an exception, so if RaiseException returns
            // there the caller gets null instead of an exception.
            BiosResultsList biosResultsList = null;
            try
            {
                ExceptionHandlerSetup();
                biosResultsList = _coreLogic.GetBiosResults(biosInfoRspList, imageId, biosVersion, serviceTag,
                  hardwareId, additionalAuthData, pem, nonce);
            }
            catch (ArgumentNullException exc)
            {
                RaiseException(exc);
                // A bare throw rethrows the same exception with its stack trace after it has been
                // reported.
                throw;
            }
            catch (DriverErrorException exc)
            {
                RaiseException(exc);
                throw;
            }
            catch (Exception exc)
            {
                // Any other exception is only reported with this message; nothing in this method
                // rethrows it.
                RaiseException("Caught unknown exception", exc);
            }
            return biosResultsList;
        }

        /// <inheritdoc />
        [ExceptionHandling]
        [ExceptionHandling(ThrownException = typeof(ArgumentNullException), UnitTestGeneratedException = typeof(ArgumentNullException))]
        public ImageCapturedArgs CaptureImage(ulong biosStartAddress, IImageStore imageStore, EventHandler<ImageCapturedArgs> onImageCaptured)
        {
            ImageCapturedArgs args = null;
            try
            {
                ExceptionHandlerSetup();
                args = _coreLogic.CaptureImage(biosStartAddress, imageStore, onImageCaptured);
            }
            catch (ArgumentNullException exc)
            {
                RaiseException(exc);
                throw;
            }
            catch (Exception exc)
            {
                // There is no DriverErrorException branch here, unlike GetBiosResults, so that and
                // any other driver or store failure is only reported here, and args is returned as
                // null if RaiseException returns.
                RaiseException("Caught unknown exception", exc);
            }
            return args;
        }
    }
}
