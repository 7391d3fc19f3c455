/*
 * Field-only attribute that stores one external name string, set through the constructor and still
 * writable afterwards.
 */
using System;

namespace Ru.RenleRen.Attributes.CommonAttributes
{
	[AttributeUsage(AttributeTargets.Field)]
	public class ExternalNameAttribute: Attribute, INameAttribute
	{
		public string Name { get; set; }

		public ExternalNameAttribute(string name) => Name = name;
	}
}
