/*
 * Reflection helpers that read custom attributes from enum fields and from types, and list the
 * values of an enum type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TraceApp.Model.Attributes;

namespace TraceApp.Business
{
    public static class AttributeHelper
    {
        /// <summary>
        /// Returns the Description of the field's DescriptionAttribute from
        /// TraceApp.Model.Attributes, or the enum name when the field has none.
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            var fi = value.GetType().GetField(value.ToString());

            var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes != null && attributes.Length > 0)
                return attributes[0].Description;
            return value.ToString();
        }

        public static IEnumerable<T> EnumToList<T>()
        {
            Type enumType = typeof(T);
            if (enumType.IsAssignableFrom(typeof(Enum)))
            {
                throw new ArgumentException("T must be of type System.Enum");
            }
            var enumValArray = Enum.GetValues(enumType);
            List<T> enumValList = new List<T>(enumValArray.Length);
            // Each value is unboxed as int, so only int-based enums get past this loop; other
            // underlying types throw InvalidCastException.
            foreach (int val in enumValArray)
            {
                enumValList.Add((T)Enum.Parse(enumType, val.ToString()));
            }
            return enumValList;
        }

        public static bool ShouldCreateOnInstall(TypeInfo type)
        {
            // With inherit set to false, only an attribute on the type itself counts. The method
            // returns false when the attribute is absent.
            var result = type.GetCustomAttribute<ShouldCreateOnInstallAttribute>(false);

            return result?.ShouldCreate ?? false;
        }

        public static bool ShouldDeleteOnAssetListCleanUp(TypeInfo type)
        {
            var result = type.GetCustomAttribute<ShouldDeleteOnAssetListCleanUpAttribute>(false);

            return result?.ShouldBeDeleted ?? false;
        }
    }
}
