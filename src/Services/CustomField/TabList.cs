/*
 * An ordered list of tab definitions, kept in the order they are added.
 */
using System.Collections.Generic;

namespace Act.Outlook.API.Services.CustomField
{
	public class TabList : List<TabDefinition>
	{

	}
}
