// Stand-in for the agent that loads plug-ins: a host program that can't be had here.
using System;

namespace Torritix.Client.Framework.Agent
{
    /// <summary>
    ///     The agent that hosts a plug-in.
    /// </summary>
    public interface IAgent
    {
    }

    /// <summary>
    ///     The stand-in agent that the example and the tests hand in.
    /// </summary>
    public class StandInAgent : IAgent
    {
    }

    /// <summary>
    ///     Registers a plug-in's identity with the agent.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginInfoAttribute : Attribute
    {
        public string Name { get; set; }

        public string Version { get; set; }

        public string Id { get; set; }
    }

    /// <summary>
    ///     What a plug-in tells the agent about itself.
    /// </summary>
    public class AgentPluginInfo
    {
        public string PluginName { get; set; }

        public Guid PluginGuid { get; set; }

        public string PluginVersion { get; set; }

        public string PluginApiVersion { get; set; }

        public string PluginDescription { get; set; }

        public string PluginState { get; set; }

        public bool PoliciesEnforced { get; set; }

        public bool PluginEnabled { get; set; }
    }
}
