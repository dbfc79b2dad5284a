/*
 * Reads the Description attribute of an enum value through reflection and falls back to the
 * member's name when the attribute is absent; SDKException uses it to turn an SDKEnum into message
 * text.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Security;

namespace Brariza.Cobp.SDK
{
    public class SDKExceptionEnums
    {
        /// <summary>
        /// Looks up the public field named after the value and takes the first DescriptionAttribute
        /// declared on it.
        /// </summary>
        public static string GetEnumDescription(Enum enumValue)
        {
            String enumName = enumValue.ToString();
            FieldInfo fieldInfo = enumValue.GetType().GetField(enumName);
            object[] attrArray = fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attrArray == null || attrArray.Length == 0)
                return enumName;

            DescriptionAttribute attr = (DescriptionAttribute)attrArray[0];
            return attr.Description;
        }
    }

}
