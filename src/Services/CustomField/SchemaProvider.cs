/*
 * Returns a new, empty field list for any entity name.
 */
using System.Collections.Generic;

namespace Act.Outlook.API.Services.CustomField
{
	public class SchemaProvider
	{
		public List<IEditableField> GetSchemaFieldsForEntity(string entity)
		{
			return new List<IEditableField>();
		}
	}
}
