// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using System;
using System.Collections.Generic;

namespace CALRIRIX.GeneralFunctionLibrary.ToolbarManager
{
    /// <summary>
    /// The host's toolbar: command groups by name, each holding commands by name. Groups and
    /// commands are created the first time they are named, so the library can tag a command the
    /// host has not built yet and the host finds the tag when it does.
    /// </summary>
    public static class ToolbarManager
    {
        private static readonly ToolbarCommandGroups _commandGroups = new ToolbarCommandGroups();

        public static ToolbarCommandGroups CommandGroups
        {
            get { return _commandGroups; }
        }
    }

    public sealed class ToolbarCommandGroups
    {
        private readonly Dictionary<string, ToolbarCommandGroup> _groups =
            new Dictionary<string, ToolbarCommandGroup>(StringComparer.OrdinalIgnoreCase);

        public ToolbarCommandGroup this[string groupName]
        {
            get
            {
                lock (_groups)
                {
                    ToolbarCommandGroup group;
                    if (!_groups.TryGetValue(groupName, out group))
                    {
                        group = new ToolbarCommandGroup(groupName);
                        _groups.Add(groupName, group);
                    }
                    return group;
                }
            }
        }
    }

    public sealed class ToolbarCommandGroup
    {
        private readonly Dictionary<string, ToolbarCommand> _commands =
            new Dictionary<string, ToolbarCommand>(StringComparer.OrdinalIgnoreCase);

        internal ToolbarCommandGroup(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public ToolbarCommand this[string commandName]
        {
            get
            {
                lock (_commands)
                {
                    ToolbarCommand command;
                    if (!_commands.TryGetValue(commandName, out command))
                    {
                        command = new ToolbarCommand(commandName);
                        _commands.Add(commandName, command);
                    }
                    return command;
                }
            }
        }
    }

    /// <summary>A toolbar command; Tag holds a marker the host shows (for example "Y" to flash).</summary>
    public sealed class ToolbarCommand
    {
        internal ToolbarCommand(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public object Tag { get; set; }
    }
}
