/*
 * Maps enum values to and from the text of their Description attributes by reflecting over the
 * enum's fields.
 */
using System;
using System.Reflection;
using DescriptionAttribute = System.ComponentModel.DescriptionAttribute;

namespace CALRIRIX.Business
{
    public static class EnumHelper
    {
        /// <summary>
        /// Looks up the field whose name equals the value's ToString text and returns the first
        /// Description on it. A field without one yields the plain name, so a member Red with no
        /// attribute returns "Red".
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            // Get the Description attribute value for the enum value
            FieldInfo fi = value.GetType().GetField(value.ToString());
            DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes != null && attributes.Length > 0)
                return attributes[0].Description;
            else
                return value.ToString();
        }

        /// <summary>
        /// Compares descriptions with ordinal, case-sensitive equality and returns the first
        /// matching field that GetFields yields; fields without a Description are skipped. No
        /// match, or a T that is not an enum, throws ArgumentException.
        /// </summary>
        public static T GetEnumFromDescription<T>(string description)
        {
            if (!typeof(T).IsEnum)
                throw new ArgumentException("T must be an enum type.");

            FieldInfo[] fields = typeof(T).GetFields();

            foreach (FieldInfo fi in fields)
            {
                DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

                // Check if the description matches any enum field
                if (attributes != null && attributes.Length > 0 &&
                    (attributes[0]).Description == description)
                {
                    // Convert the field value to an enumeration value
                    return (T)fi.GetValue(null);
                }
            }

            throw new ArgumentException("No enum value with the given description was found.");
        }

    }
}
