using System;

namespace Act.Outlook.API.Services.CommandDispatching
{
	/// <summary>
	/// Given a certain context, what is the correct thing to do, and what is the correct context to do it for? 
	/// Context tells the code where it is currently at in the system (what you are looking at), and what 
	/// context the command is being called in.
	/// </summary>
	public class DispatchContext
	{
		/// <summary>
		/// State: What is the current context of teh application?
		/// </summary>
		public string ContextEntityName { get; set; }

		/// <summary>
		/// State: What is the Id of the object that the user is currently accessing?
		/// </summary>
		public string ContextId { get; set; }

		/// <summary>
		/// State: What is the Id of the object that contains the object that I am accessing?
		/// Example: Activity Page (context) is displaying a Contact.  The Activities and
		/// History Page list all of the activities and history for that Contact.  A list item
		/// is selected on that list page, and a link is clicked to go to the detail page for the
		/// Activity or History.  The Detail Pages "Parent" is the contact.  Without the
		/// Parent id, we would only have context as to what page is currently being displayed,
		/// but would not know which linked Contact you are looking at.  This other dude tells us
		/// who is the 'owner' of the resource the user wants to see.
		/// </summary>
		public string ContextParentId { get; set; }

		/// <summary>
		/// Action:  What does this app want to do with this context?
		/// </summary>
		public string ActionName { get; set; }
	}
}
