/*
 * ElementType tags a property with the composition element it supplies, for lookup by reflection.
 * ElementCode gives an enum field a description and the text it emits, which defaults to that
 * description.
 */
using System;

namespace DuoSerialKeyboardEmulator.Helpers
{
	[AttributeUsage(AttributeTargets.Property)]
	public class ElementType : Attribute
	{
		public CompositionElement Element { get; set; }

		public ElementType(CompositionElement aElement)
		{
			Element = aElement;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class ElementCode : Attribute
	{
		public string Value { get; set; }
		public string Description { get; set; }

		public ElementCode(string aDescription, string aValue = null)
		{
			Description = aDescription;
			if (aValue == null)
				Value = Description;
			else
				Value = aValue;
		}
	}
}
