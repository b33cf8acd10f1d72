namespace Act.Outlook.API.Services.CustomField
{
	/// <summary>
	/// This saves as a NumericField element, which GetField does not list, so it is dropped when
	/// the layout is read back.
	/// </summary>
	public class NumericField : BaseField, IEditableField
	{
		public string GetControlName()
		{
			return "NumericField";
		}
	}
}
