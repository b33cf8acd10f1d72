namespace Act.Outlook.API.Services.CustomField
{
	/// <summary>
	/// This saves as a NoteField element, which GetField does not recognize, so it is dropped when
	/// the layout is read back.
	/// </summary>
	public class NoteField : BaseField, IEditableField
	{
		public string GetControlName()
		{
			return "NoteField";
		}
	}
}
