/*
 * A link field named UrlField whose Configure reads only the base attributes. Its Value is a
 * separate property from BaseField.Value.
 */
using System.Xml;


namespace Act.Outlook.API.Services.CustomField
{
	public class UrlField : BaseField, IEditableField
	{
		public new object Value { get; set; }

		public void Configure(XmlNode node)
		{
			base.Configure(node);
			_impConfigure(this, node);
		}

		public string GetControlName()
		{
			return "UrlField";
		}

		protected static void _impConfigure(UrlField field, XmlNode node)
		{

		}
	}
}
