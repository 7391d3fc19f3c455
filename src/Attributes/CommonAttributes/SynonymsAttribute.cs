/*
 * Field-only attribute that holds any number of synonym strings plus the same strings joined by
 * commas, so "a" and "b" give CombinedName "a,b".
 */
using System;

namespace Ru.RenleRen.Attributes.CommonAttributes
{
	[AttributeUsage(AttributeTargets.Field)]
	public class SynonymsAttribute: Attribute
	{
		public readonly string[] Synonyms;
		public readonly string CombinedName;

		public SynonymsAttribute(params string[] synonyms) {
			this.Synonyms = synonyms;
			this.CombinedName = string.Join(",", synonyms);
		}
	}
}
