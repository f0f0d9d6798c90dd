// Stand-in for Tekla Structures' Open API (Tekla.Structures.Plugins): plug-in attributes and the connection plug-in base.
using System;
using System.Collections;

namespace Tekla.Structures.Plugins
{
    /// <summary>Names a plug-in class; a component whose Name matches runs it.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginAttribute : Attribute
    {
        public PluginAttribute(string name) { Name = name; }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginUserInterfaceAttribute : Attribute
    {
        public PluginUserInterfaceAttribute(string description) { Description = description; }

        public string Description { get; }
    }

    /// <summary>Marks a field of a plug-in's data class that is filled from the component attribute of this name.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class StructuresFieldAttribute : Attribute
    {
        public StructuresFieldAttribute(string attributeName) { AttributeName = attributeName; }

        public string AttributeName { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SecondaryTypeAttribute : Attribute
    {
        public SecondaryTypeAttribute(ConnectionBase.SecondaryType type) { Type = type; }

        public ConnectionBase.SecondaryType Type { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AutoDirectionTypeAttribute : Attribute
    {
        public AutoDirectionTypeAttribute(AutoDirectionTypeEnum type) { Type = type; }

        public AutoDirectionTypeEnum Type { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PositionTypeAttribute : Attribute
    {
        public PositionTypeAttribute(PositionTypeEnum type) { Type = type; }

        public PositionTypeEnum Type { get; }
    }

    /// <summary>
    /// Base of connection plug-ins. The host constructs the plug-in with its data object, sets Identifier (the
    /// component), Primary and Secondaries (identifiers of the parts), and calls Run in the component's work plane (see PluginHost.ComponentFrame).
    /// </summary>
    public abstract class ConnectionBase
    {
        public enum SecondaryType { SECONDARYTYPE_ONE, SECONDARYTYPE_MULTIPLE }

        public Identifier Identifier { get; internal set; } = new Identifier();

        public Identifier Primary { get; internal set; }

        public ArrayList Secondaries { get; internal set; } = new ArrayList();

        public abstract bool Run();
    }
}
