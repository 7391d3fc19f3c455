/*
 * Field-only attribute that stores one command name string, set through the constructor and still
 * writable afterwards.
 */
using System;

namespace Ru.RenleRen.Attributes.CommonAttributes
{
	[AttributeUsage(AttributeTargets.Field)]
	public class CommandNameAttribute : Attribute, INameAttribute
	{
		public string Name { get; set; }

		public CommandNameAttribute(string name) => Name = name;
	}
}
