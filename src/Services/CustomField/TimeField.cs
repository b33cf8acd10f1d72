/*
 * A time field that reports TimeField as its control and element name.
 */
namespace Act.Outlook.API.Services.CustomField
{
	public class TimeField : BaseField, IEditableField
	{
		public string GetControlName()
		{
			return "TimeField";
		}
	}
}
