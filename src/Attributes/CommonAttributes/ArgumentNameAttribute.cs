/*
 * Field-only attribute that stores one argument name string, set through the constructor and still
 * writable afterwards.
 */
using System;

namespace Ru.RenleRen.Attributes.CommonAttributes
{
	[AttributeUsage(AttributeTargets.Field)]
	public class ArgumentNameAttribute: Attribute, INameAttribute
	{
		public string Name { get; set; }

		public ArgumentNameAttribute(string name) => Name = name;
	}
}
