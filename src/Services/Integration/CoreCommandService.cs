/*
 * Turns a command name into CoreCommandArgs and raises OnInvokeCoreCommand with the caller's
 * sender.
 */
using System;

namespace Act.Outlook.API.Services.Integration
{
    public class CoreCommandService : ICoreCommandService
    {
        public event EventHandler<CoreCommandArgs> OnInvokeCoreCommand;
        public void InvokeCoreCommand(object sender, string commandName)
        {
            var args = new CoreCommandArgs(commandName);
            // Handlers run synchronously on the calling thread; with no subscribers, the call does
            // nothing.
            OnInvokeCoreCommand?.Invoke(sender, args);
        }
    }
}
