namespace Torritix.TrustedDevice.Common.Enums
{
    /// <summary>
    ///     The state a plug-in reports to the agent.
    /// </summary>
    public enum ManagerState
    {
        ManagerStateActive
    }
}
