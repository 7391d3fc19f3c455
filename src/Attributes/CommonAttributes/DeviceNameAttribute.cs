/*
 * Field-only attribute that stores one device name string, set through the constructor and still
 * writable afterwards.
 */
using System;

namespace Ru.RenleRen.Attributes.CommonAttributes
{
	[AttributeUsage(AttributeTargets.Field)]
	public class DeviceNameAttribute: Attribute, INameAttribute
	{
		public string Name { get; set; }

		public DeviceNameAttribute(string name) => Name = name;
	}
}
