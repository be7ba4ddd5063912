/*
 * Holds fixed strings for the plug-in's description and for the text shown when its manager state
 * is active.
 */
namespace Torritix.TrustedDevice.Agent.Plugin.BIOSDriver
{
    /// <summary>
    ///     The plug-in's strings.
    /// </summary>
    internal static class Resources
    {
        public const string PluginDescriptionBIOSDriver = "Measures the BIOS regions and captures the SPI flash image";

        public const string ManagerStateActive = "Active";
    }
}
