using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace DuoSerialKeyboardEmulator.Helpers
{
	public static class ExtensionMethods
	{
		// Adds the value only if it is not empty and not already present
		public static void	AddUniqueIfNotEmpty(this List<string> aList, string value)
		{
			// Null, empty and duplicate values are ignored.
			if (value != null && value != string.Empty && !aList.Contains(value))
				aList.Add(value);
		}

		// Gets the Description attribute of an enum value, or its name
		public static string	GetDescription(this Enum value)
		{
			Type enumType = value.GetType();
			string name = Enum.GetName(enumType, value);
			// The name is null for values with no declared member, such as combined flags or cast
			// integers. In that case ToString is returned.
			if (name != null)
			{
				FieldInfo field = enumType.GetField(name);
				if (field != null)
				{
					DescriptionAttribute attribute = Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) as DescriptionAttribute;
					if (attribute != null)
						return attribute.Description;
				}
			}
			return value.ToString();
		}

		// Gets the ElementCode attribute of an enum value
		public static ElementCode	GetElementCode(this Enum value)
		{
			Type enumType = value.GetType();
			string name = Enum.GetName(enumType, value);
			if (name != null)
			{
				FieldInfo field = enumType.GetField(name);
				if (field != null)
				{
					ElementCode attribute = Attribute.GetCustomAttribute(field, typeof(ElementCode)) as ElementCode;
					if (attribute != null)
						return attribute;
				}
			}
			// Returns null when the member has no ElementCode, so callers must check the result.
			return null;
		}

		// Gets the ElementType attribute of a property
		public static ElementType	GetElementType(this PropertyInfo value)
		{
			// With inherit set to true, inherited declarations are searched too. Only the first
			// attribute is used.
			object[] attributes = value.GetCustomAttributes(typeof(ElementType), true);
			if (attributes.Length == 0)
				return null;

			return (ElementType) attributes[0];
		}
	}
}
