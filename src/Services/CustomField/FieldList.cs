/*
 * A bindable list of editable fields that raises list-change notifications as fields are added or
 * removed.
 */
using System.ComponentModel;

namespace Act.Outlook.API.Services.CustomField
{
	public class FieldList : BindingList<IEditableField>
	{

	}
}
