using System;

namespace Ru.RenleRen.Attributes.CommonAttributes
{
	[AttributeUsage(AttributeTargets.Field)]
	public class DeviceNameAttribute: Attribute, INameAttribute
	{
		public string Name { get; set; }
	}
}
