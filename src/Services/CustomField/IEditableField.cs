using System.Xml;

namespace Act.Outlook.API.Services.CustomField
{
	/// <summary>
	/// A field of an editable layout, read from and written to a layout XML element.
	/// </summary>
	public interface IEditableField
	{
		string Caption { get; set; }
		string BindProperty { get; set; }
		bool IsRequired { get; set; }
		void Configure(XmlNode node);
		void SaveTo(XmlNode node);
		string GetControlName();
	}
}
