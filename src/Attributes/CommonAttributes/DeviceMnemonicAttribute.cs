/*
 * Field-only attribute that stores one device mnemonic string, set through the constructor and
 * still writable afterwards.
 */
using System;

namespace Ru.RenleRen.Attributes.CommonAttributes
{
	[AttributeUsage(AttributeTargets.Field)]
	public class DeviceMnemonicAttribute: Attribute, INameAttribute
	{
		public string Name { get; set; }

		public DeviceMnemonicAttribute(string name) => Name = name;
	}
}
