/*
 * A captioned tab whose field list is created empty on construction.
 */
namespace Act.Outlook.API.Services.CustomField
{
	public class TabDefinition
	{
		public string Caption { get; set; }

		public FieldList Fields { get; set; }
		public TabDefinition()
		{
			Fields = new FieldList();
		}
	}
}
