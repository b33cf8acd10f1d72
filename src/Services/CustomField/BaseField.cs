/*
 * Holds the state every editable field shares: value, caption, bound property name and required
 * flag. Configure reads the 'property' and 'caption' attributes of an XML node, and SaveTo writes
 * them back as attributes created from the node's owner document. SetField assigns a backing field
 * only when the value differs, then raises PropertyChanged and then calls the single registered
 * change callback. Fields order by ordinal comparison of BindProperty.
 */
using System.Xml;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System;
using System.Collections.Generic;

namespace Act.Outlook.API.Services.CustomField
{
	public class BaseField : IComparable<IEditableField>
	{
		public event PropertyChangedEventHandler PropertyChanged;
		public object Value { get; set; }
		public string Caption { get; set; }
		public string BindProperty { get; set; }
		public bool IsRequired { get; set; }

		public virtual void Configure(XmlNode node)
		{
			// A missing attribute leaves the matching property at its current value.
			if (node == null || node.Attributes == null)
				return;

			var possibleNode = node.Attributes.GetNamedItem("property");
			if (possibleNode != null)
			{
				BindProperty = possibleNode.InnerText;
			}
			var captionNode = node.Attributes.GetNamedItem("caption");
			if (captionNode != null)
			{
				Caption = captionNode.InnerText;
			}
		}

		public virtual void SaveTo(XmlNode node)
		{
			if (node == null || node.OwnerDocument == null)
				return;

			var att = node.OwnerDocument.CreateAttribute("property");
			att.InnerText = BindProperty;
			node.Attributes.Append(att);

			var captionAtt = node.OwnerDocument.CreateAttribute("caption");
			captionAtt.InnerText = Caption;
			node.Attributes.Append(captionAtt);
		}

		/// <summary>
		/// Only one callback is kept; a later registration replaces the earlier one.
		/// </summary>
		private Action<string> _changeCallback;
		public void RegisterChangeCallback(Action<string> callback)
		{
			_changeCallback = callback;
		}

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			// Returning false on equal values lets callers skip work, and no notification or
			// callback fires.
			if (EqualityComparer<T>.Default.Equals(field, value)) return false;
			field = value;
			OnPropertyChanged(propertyName);
			_changeCallback?.Invoke(propertyName);
			return true;
		}

		public int CompareTo(IEditableField other)
		{
			// A null other gives -1, so this field sorts before null.
			if (other == null)
				return -1;

			return string.CompareOrdinal(BindProperty, other.BindProperty);
		}

		public override string ToString()
		{
			return $"{BindProperty} \"{Caption}\"";
		}
	}
}
