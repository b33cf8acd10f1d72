/*
 * A text field named EditField whose Configure reads only the base property and caption
 * attributes. Its Value is a separate property from BaseField.Value.
 */
using System.Xml;

namespace Act.Outlook.API.Services.CustomField
{
	public class EditField : BaseField, IEditableField
	{
		public new object Value { get; set; }

		public void Configure(XmlNode node)
		{
			base.Configure(node);
			_impConfigure(this, node);
		}

		public string GetControlName()
		{
			return "EditField";
		}

		protected static void _impConfigure(EditField field, XmlNode node)
		{
		}
	}
}
