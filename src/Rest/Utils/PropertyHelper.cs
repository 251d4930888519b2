/*
 * Finds the label to show for a property. It uses the text of a DisplayNameAttribute on the
 * property, searched with inheritance, and falls back to the property's own name when that
 * attribute is absent or its text is empty. The Type overload first looks the property up by name
 * and returns null if none is found.
 */
using System;
using System.Reflection;
using System.ComponentModel;

namespace CALRIRIX.Business.Rest.Utils
{
    public static class PropertyHelper
    {
        public static string GetDisplayName(Type type, string propertyName)
        {
            PropertyInfo prop = type.GetProperty(propertyName);
            
            if (prop != null)
            {
                return GetDisplayName(prop);
            }
            
            return null;
        }
        
        public static string GetDisplayName(PropertyInfo property)
        {
            string displayName = GetAttributeDisplayName(property);
            return !string.IsNullOrEmpty(displayName) ? displayName : property.Name;
        }
        
        /// <summary>
        /// Returns null when no attribute is present and empty when the first one cannot be read as
        /// DisplayNameAttribute; the caller falls back to the name in both cases.
        /// </summary>
        private static string GetAttributeDisplayName(PropertyInfo property)
        {
            object[] atts = property.GetCustomAttributes(typeof(DisplayNameAttribute), true);
            
            if (atts.Length > 0)
            {
                DisplayNameAttribute attrib = atts[0] as DisplayNameAttribute;
                if (attrib != null)
                {
                    return attrib.DisplayName;
                }
                
                return string.Empty;
            }
            
            return null;
        }
    }
}
