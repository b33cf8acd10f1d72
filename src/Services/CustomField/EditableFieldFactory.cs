/*
 * Creates field objects from names in two vocabularies. GetField takes the XML element names that
 * GetControlName writes. GetFieldFromActType takes the type strings of a repository Field, and
 * GetEditableField copies that Field's caption, name and required flag onto the result. Both
 * lookups are case-insensitive and return null for unknown names.
 */
using Act.WebAPI.Repository;
using System;

namespace Act.Outlook.API.Services.CustomField
{
	public class EditableFieldFactory
	{
		/// <param name="controlName">The case insenstive name of the IEditableField to create</param>
		public static IEditableField GetField(string controlName)
		{
			// controlName must not be null, because ToLower is called on it directly.
			switch (controlName.ToLower())
			{
				case "editfield":
					return new EditField();
				case "urlfield":
					return new UrlField();
				case "datefield":
					// DateField yields a date-only field and DateTimeField does not, which matches
					// DateField.GetControlName so a saved field reloads with the same flag.
					return new DateField() { DateOnly = true };
				case "datetimefield":
					return new DateField();
				case "picklistfield":
					return new PicklistField();
				case "emailfield":
					return new EmailField();
				case "phonefield":
					return new PhoneField();
				case "yesnofield":
					return new CheckBoxField();
				case "decimal":
					return new NumericField();
				case "numberfield":
				case "numericfield":
					return new NumericField();
				case "timefield":
					return new TimeField();
				case "notefield":
				// An element named MemoField also loads as a NoteField.
				case "memofield":
					//Not going to create this type of field on the newer versions, so we should suppot it.
					return new NoteField();
			}
			return null;
		}

		public static IEditableField GetEditableField(Field field)
		{
			if (field == null)
				return null;

			string type = field.type;
			if (string.IsNullOrEmpty(type))
			{
				return null;
			}

			string caption = field.displayName;
			string name = field.name;


			IEditableField f = GetFieldFromActType(type, field);
			if (f != null)
			{
				f.Caption = caption;
				f.BindProperty = name;
				// A nullable repository field is optional and a non-nullable one is required.
				f.IsRequired = !field.isNullable;
				return f;
			}

			return null;
		}

		public static IEditableField GetFieldFromActType(string fieldType, Field field)
		{
			switch (fieldType.ToLower())
			{
				case "character":
					// A character field with a picklist becomes a PicklistField; without one it
					// becomes a plain EditField.
					if (field.Picklst != null)
					{
						return new PicklistField()
						{
							PicklistId = field.Picklst.Id,
							PicklistDescription = field.Picklst.Description,
							MultiSelect = string.Compare(field.name, "idstatus", StringComparison.OrdinalIgnoreCase) == 0 // for now, hard-code idstatus as a multiselect field
						};
					}
					return new EditField();
				case "url":
					return new UrlField();
				case "date":
				case "datetime":
					// "Date" in any case sets DateOnly.
					return new DateField() { DateOnly = string.Equals(fieldType, "Date", StringComparison.OrdinalIgnoreCase) };
				case "picklistfield":
					return new PicklistField();
				case "email":
					return new EmailField();
				case "phone":
					return new PhoneField();
				case "yesno":
					return new CheckBoxField();
				case "decimal":
				case "number":
					return new NumericField();
				case "time":
					return new TimeField();
				case "memo":
				case "memofield":
					return new MemoField();
			}
			return null;
		}
	}
}
