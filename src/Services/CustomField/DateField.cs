using System.Xml;

namespace Act.Outlook.API.Services.CustomField
{
	/// <summary>
	/// DateOnly is not written to or read from XML, so after a round trip it comes from the element
	/// name alone.
	/// </summary>
	public class DateField : BaseField, IEditableField
	{
		public bool DateOnly { get; set; }

		public void Configure(XmlNode node)
		{
			base.Configure(node);
			_impConfigure(this, node);
		}

		public string GetControlName()
		{
			return "DateField";
		}

		protected static void _impConfigure(DateField field, XmlNode node)
		{
		}
	}
}
