/*
 * Event data naming the type and ID of an added item; the one-argument constructor sets ItemId to
 * an empty string, while the parameterless one leaves both values null.
 */
namespace Act.Outlook.API.Services.Integration
{
    public class ItemAddedEventArgs
    {
        public string ItemType { get; set; }
        public string ItemId { get; set; }

        public ItemAddedEventArgs()
        {
        }

        public ItemAddedEventArgs(string itemType) : this(itemType, string.Empty)
        {
        }

        public ItemAddedEventArgs(string itemType, string itemId)
        {
            ItemType = itemType;
            ItemId = itemId;
        }
    }
}
