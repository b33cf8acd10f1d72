/*
 * Declares a service type with no members.
 */
namespace Act.Outlook.API.Services.CustomField
{
	public class CustomFieldService
	{
	}
}
