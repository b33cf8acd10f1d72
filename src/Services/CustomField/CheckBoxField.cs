/*
 * A yes/no field that reports YesNoField as its control and element name.
 */
namespace Act.Outlook.API.Services.CustomField
{
	public class CheckBoxField : BaseField, IEditableField
	{
		public string GetControlName()
		{
			return "YesNoField";
		}
	}
}
