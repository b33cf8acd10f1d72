/*
 * Lowercase command-name string constants that can be passed as the commandName of
 * CoreCommandService.InvokeCoreCommand.
 */
namespace Act.Outlook.API.Services.Integration
{
    public class CoreCommands
    {
        public const string AddressBook = "addressbook";
        public const string QuickAttach = "quickattach";
        public const string CreateActivity = "createactivity";
        public const string CreateContact = "createcontact";
        public const string AttachToContacts = "attachtocontacts";
    }
}
