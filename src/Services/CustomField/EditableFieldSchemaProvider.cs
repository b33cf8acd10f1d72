/*
 * Builds an EditableEntity from the XML in the EditableEntity resource, ignoring entityType, so
 * every type gets the same layout. SaveEntity returns early for an empty type or a null entity and
 * otherwise serialises the entity with GetSchemaDocument.
 */
using System.Xml;

namespace Act.Outlook.API.Services.CustomField
{
	public class EditableFieldSchemaProvider
	{

		public static EditableEntity GetEditableEntity(string entityType)
		{
			string schemaXml = Properties.Resources.EditableEntity;
			var xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(schemaXml);

			var entity = new EditableEntity(xmlDoc);
			return entity;
		}

		public static void SaveEntity(string entityType, EditableEntity entity)
		{
			if (string.IsNullOrEmpty(entityType) ||
				entity == null)
			{
				return;
			}

			string xml = entity.GetSchemaDocument();
		}

	}
}
