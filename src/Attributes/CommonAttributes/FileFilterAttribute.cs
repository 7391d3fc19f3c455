/*
 * Field-only attribute that stores one file filter string in its Name property, set through the
 * constructor.
 */
using System;

namespace Ru.RenleRen.Attributes.CommonAttributes
{
	[AttributeUsage(AttributeTargets.Field)]
	public class FileFilterAttribute: Attribute, INameAttribute
	{
		public string Name { get; set; }

		public FileFilterAttribute(string name) => Name = name;
	}
}
