/*
 * An e-mail field named EmailField whose Configure reads only the base attributes. Its Value is a
 * separate property from BaseField.Value.
 */
using System.Xml;

namespace Act.Outlook.API.Services.CustomField
{
	public class EmailField : BaseField, IEditableField
	{
		public new object Value { get; set; }

		public void Configure(XmlNode node)
		{
			base.Configure(node);
			_impConfigure(this, node);
		}

		public string GetControlName()
		{
			return "EmailField";
		}

		protected static void _impConfigure(EmailField field, XmlNode node)
		{

		}
	}
}
