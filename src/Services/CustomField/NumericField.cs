/*
 * A number field named NumericField; the factory creates it for decimal, number and numeric names.
 */
namespace Act.Outlook.API.Services.CustomField
{
	public class NumericField : BaseField, IEditableField
	{
		public string GetControlName()
		{
			return "NumericField";
		}
	}
}
