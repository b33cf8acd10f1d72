/*
 * A phone field named PhoneField whose Configure reads only the base attributes. A callback
 * registered through this class's RegisterChangeCallback is discarded, so SetField has none to
 * invoke.
 */
using System;
using System.Xml;

namespace Act.Outlook.API.Services.CustomField
{
	public class PhoneField : BaseField, IEditableField
	{
		public void RegisterChangeCallback(Action<string> callback)
		{
		}


		public void Configure(XmlNode node)
		{
			base.Configure(node);
			_impConfigure(this, node);
		}

		public string GetControlName()
		{
			return "PhoneField";
		}

		protected static void _impConfigure(PhoneField field, XmlNode node)
		{

		}
	}
}
