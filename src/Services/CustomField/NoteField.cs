/*
 * A note field that reports NoteField as its control and element name.
 */
namespace Act.Outlook.API.Services.CustomField
{
	public class NoteField : BaseField, IEditableField
	{
		public string GetControlName()
		{
			return "NoteField";
		}
	}
}
