using System;
using System.Xml;

namespace Act.Outlook.API.Services.CustomField
{
	/// <summary>
	/// These methods hide the base members instead of overriding them. Through a BaseField
	/// reference the base SaveTo still runs.
	/// </summary>
	public class MemoField : BaseField, IEditableField
	{
		public string GetControlName()
		{
			return "MemoField";
		}
		/// <summary>
		/// Tells the parent object to reload the field when this field has been changed.
		/// </summary>
		/// <param name="callback"></param>
		public void RegisterChangeCallback(Action<string> callback)
		{
			//nothing to do here, Memo field is always readonly even though its updateable.
		}

		/// <summary>
		/// Memo fields not entirely supporting in the contact details, skipping over these
		/// </summary>
		/// <param name="node"></param>
		public void SaveTo(XmlNode node)
		{
			//nothing to do here, Memo field is always readonly even though its updateable.
		}
	}
}
