using System.Xml;

namespace Act.Outlook.API.Services.CustomField
{
	/// <summary>
	/// DateOnly is not written to or read from XML as a value: the element name, DateField or
	/// DateTimeField, carries it.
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
			return DateOnly ? "DateField" : "DateTimeField";
		}

		protected static void _impConfigure(DateField field, XmlNode node)
		{
		}
	}
}
