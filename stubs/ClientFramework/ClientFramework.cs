// Stand-in for the client framework, the host program that loads plugins: the plugin attributes
// and the agent that the host hands to a plugin's constructor. It loads nothing by itself.
namespace Torritix.Client.Framework.Common.Annotations
{
    /// <summary>
    /// Names a plugin to the host.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginAttribute(string id, string name) : Attribute
    {
        public string Id { get; } = id;
        public string Name { get; } = name;
        public string Version { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Names the publisher of a plugin.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PublisherAttribute : Attribute
    {
        public string Name { get; set; }
        public string Support { get; set; }
        public string Website { get; set; }
    }
}

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// Names a plugin that the host resolves and hands to this plugin.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class PluginRequiresAttribute : Attribute
    {
        public string Id { get; set; }
        public string Version { get; set; }
        public bool AllowDynamicResolving { get; set; }
    }

    /// <summary>
    /// Names the types under which the host hands required plugins over.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DependencyKnownTypesAttribute(params Type[] types) : Attribute
    {
        public Type[] Types { get; } = types;
    }
}

namespace Torritix.Client.Framework.Interfaces
{
    /// <summary>
    /// The host's agent, handed to each plugin it constructs.
    /// </summary>
    public interface IAgent
    {
    }

    /// <summary>
    /// The agent that the host hands over.
    /// </summary>
    public sealed class Agent : IAgent
    {
    }
}
