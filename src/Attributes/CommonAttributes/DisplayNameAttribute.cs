/*
 * Field-only attribute that stores one display name string, set through the constructor and still
 * writable afterwards.
 */
using System;

namespace Ru.RenleRen.Attributes.CommonAttributes
{
	[AttributeUsage(AttributeTargets.Field)]
	public class DisplayNameAttribute: Attribute, INameAttribute
	{
		public string Name { get; set; }

		public DisplayNameAttribute(string name) => Name = name;
	}
}
