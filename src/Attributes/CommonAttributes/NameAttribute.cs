/*
 * Field-only attribute that stores one name string, set through the constructor and still writable
 * afterwards.
 */
using System;

namespace Ru.RenleRen.Attributes.CommonAttributes
{
	[AttributeUsage(AttributeTargets.Field)]
	public class NameAttribute: Attribute, INameAttribute
	{
		public string Name { get; set; }

		public NameAttribute(string name) => Name = name;
	}
}
