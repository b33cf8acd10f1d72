/*
 * A field bound to a picklist that keeps the picklist id in XML as a picklistId attribute and the
 * description as the element's text. SaveTo and Configure mirror each other, so a field saved with
 * both id and description reads back with both.
 */
using System.Xml;

namespace Act.Outlook.API.Services.CustomField
{
	public class PicklistField : BaseField, IEditableField
	{
		public string PicklistId { get; set; }
		public string PicklistDescription { get; set; }
		public bool MultiSelect { get; set; }

		public void Configure(XmlNode node)
		{
			base.Configure(node);
			_impConfigure(this, node);
		}

		public override void SaveTo(XmlNode node)
		{
			base.SaveTo(node);

			// Without a PicklistId, neither the attribute nor the description is written, so a
			// description on its own is not saved.
			if (!string.IsNullOrEmpty(PicklistId))
			{
				var att = node.OwnerDocument.CreateAttribute("picklistId");
				att.InnerText = PicklistId;

				node.Attributes.Append(att);

				// I guess I will opt to show the picklist description.
				if (!string.IsNullOrEmpty(PicklistDescription))
				{
					node.InnerText = PicklistDescription;
				}
			}
		}

		public string GetControlName()
		{
			return "PicklistField";
		}

		protected static void _impConfigure(PicklistField field, XmlNode node)
		{
			if (field == null || node == null)
				return;

			var possibleNode = node.Attributes.GetNamedItem("picklistId");
			if (possibleNode != null)
			{
				field.PicklistId = possibleNode.InnerText;
				// The text is read only when picklistId is present, matching what SaveTo writes.
				if (!string.IsNullOrEmpty(node.InnerText))
				{
					field.PicklistDescription = node.InnerText;
				}
			}

		}
	}
}
