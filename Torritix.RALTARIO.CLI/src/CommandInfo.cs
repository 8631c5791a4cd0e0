/*
 * Holds a parsed command name and its option-to-value map.
 */
using System.Collections.Generic;

namespace Torritix.RALTARIO.CLI
{
    public class CommandInfo
    {
        public string Command { get; set; }
        public Dictionary<string, string> CommandOption { get; set; }

    }
}
