/*
 * Event data that carries only the name of a core command to run.
 */
using System;

namespace Act.Outlook.API.Services.Integration
{
    public class CoreCommandArgs : EventArgs
    {
        public string CommandName { get; set; }
        public CoreCommandArgs(string commandName)
        {
            CommandName = commandName;
        }
    }
}
