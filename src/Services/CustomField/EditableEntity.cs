/*
 * Models an editable layout as header fields plus captioned tabs, each with its own field list.
 * The XmlDocument constructor parses an EditableEntity root, creates each field from its element
 * name through EditableFieldFactory and lets the field configure itself. GetSchemaDocument does
 * the reverse: it writes one element per field, named by GetControlName, and lets the field save
 * its own attributes. IsPropertyBound searches header fields and then every tab for a
 * case-insensitive BindProperty match.
 */
using System.Xml;
using System.Linq;

namespace Act.Outlook.API.Services.CustomField
{
	public class EditableEntity : ObjectBase
	{
		public FieldList HeaderFields { get; set; }
		public TabList Tabs { get; set; }

		public EditableEntity()
		{
			HeaderFields = new FieldList();
			Tabs = new TabList();
		}

		// Determine if one of the editable fields binds to the property
		// provided by the propertyName parameter.  If yes, then return true;
		// otherwise, false.
		public bool IsPropertyBound(string propertyName)
		{
			// Null or empty names return false, even when a field has an empty BindProperty.
			if (string.IsNullOrEmpty(propertyName))
			{
				return false;
			}

			if (HeaderFields.Any(f => string.Compare(f.BindProperty, propertyName, System.StringComparison.OrdinalIgnoreCase) == 0))
			{
				return true;
			}

			foreach(TabDefinition tab in Tabs)
			{
				if (tab.Fields.Any(f => string.Compare(f.BindProperty, propertyName, System.StringComparison.OrdinalIgnoreCase) == 0))
				{
					return true;
				}
			}

			return false;
		}

		public EditableEntity(XmlDocument document)
			: this()
		{
			// A null document or a root with another name leaves the empty lists from the default
			// constructor.
			if (document == null)
			{
				return;
			}

			var root = document.DocumentElement;
			if (root.Name != "EditableEntity")
				return;

			// Header fields are read from Header/Fields, which is the same path ProcessFieldsImp
			// writes under Header.
			var headerNode = root.SelectSingleNode("Header/Fields");
			if (headerNode != null)
			{
				ProcessFieldsList(headerNode, HeaderFields);
			}

			var tabsNode = root.SelectSingleNode("Tabs");
			if (tabsNode != null)
			{
				foreach (XmlNode node in tabsNode.ChildNodes)
				{
					// Any element child of Tabs is treated as a tab. A tab without a Caption child
					// is skipped along with all its fields.
					if (node.NodeType == XmlNodeType.Element ||
						node.Name == "Tab")
					{
						var captionNode = node.SelectSingleNode("Caption");
						if (captionNode != null)
						{
							var tabDefinition = new TabDefinition();
							tabDefinition.Caption = captionNode.InnerText;

							var fieldsNode = node.SelectSingleNode("Fields");
							if (fieldsNode != null)
							{
								ProcessFieldsList(fieldsNode, tabDefinition.Fields);
							}
							Tabs.Add(tabDefinition);
						}
					}
				}
			}
		}

		private void ProcessFieldsList(XmlNode fieldsNode, FieldList fields)
		{
			foreach (XmlNode node in fieldsNode.ChildNodes)
			{
				if (node.NodeType == XmlNodeType.Element)
				{
					// The factory returns null for element names it does not know, and those
					// fields are dropped on load.
					var field = EditableFieldFactory.GetField(node.Name);
					if (field != null)
					{
						field.Configure(node);
						fields.Add(field);
					}
				}
			}
		}

		public string GetSchemaDocument()
		{
			var reportDocument = new XmlDocument();
			// The skeleton provides the fixed Header and Tabs containers that the loop below
			// fills.
			reportDocument.LoadXml("<EditableEntity><Header></Header><Tabs></Tabs></EditableEntity>");

			if (reportDocument.DocumentElement == null)
			{
				return string.Empty;
			}

			// Header fields
			var headerNode = reportDocument.DocumentElement.SelectSingleNode("Header");
			if (headerNode != null)
			{
				ProcessFieldsImp(headerNode, HeaderFields);
			}

			// Tabs
			var tabsParentNode = reportDocument.DocumentElement.SelectSingleNode("Tabs");
			if (tabsParentNode != null)
			{
				foreach (TabDefinition tab in Tabs)
				{
					var tabNode = reportDocument.CreateElement("Tab");
					tabsParentNode.AppendChild(tabNode);
					var captionNode = reportDocument.CreateElement("Caption");
					captionNode.InnerText = tab.Caption;
					tabNode.AppendChild(captionNode);
					ProcessFieldsImp(tabNode, tab.Fields);
				}
			}
			return reportDocument.InnerXml;
		}

		private void ProcessFieldsImp(XmlNode containerNode, FieldList fieldList)
		{
			if (containerNode == null || containerNode.OwnerDocument == null || fieldList == null)
				return;

			// Every container gets a Fields element, even for an empty list, so the constructor's
			// Fields lookups still find it.
			var xmlFieldsNode = containerNode.OwnerDocument.CreateElement("Fields");
			containerNode.AppendChild(xmlFieldsNode);
			foreach (IEditableField field in fieldList)
			{
				// The element name drives reload. For example, a DateField with DateOnly true is
				// written as DateField, and the factory maps that back to DateOnly true.
				var fieldNode = containerNode.OwnerDocument.CreateElement(field.GetControlName());
				xmlFieldsNode.AppendChild(fieldNode);
				field.SaveTo(fieldNode);

			}
		}
	}
}
