using System;

namespace JalviBex.Settings.UI.ViewModel
{
    /// <summary>
    /// Attaches a display string to an enum field.
    /// </summary>
    public class EnumValue : Attribute
    {
        private string _value;

        public EnumValue(string value)
        {
            _value = value;
        }

        public string Value { get { return _value; } }

        /// <summary>
        /// Get value for specific enumeration field
        /// </summary>
        /// <param name="value">Enumeration you want to access, e.g SomeEnum.FirstValue, (SomeEnum)2</param>
        /// <returns>The attribute value, or null if the field has none</returns>
        public static string GetAttributeValueFromEnum(Enum value)
        {
            string stringvalue = null;
            Type type = value.GetType();
            var fieldInfo = type.GetField(value.ToString());
            // Throws when the value is not a defined member, because GetField then returns null.
            var attributes = fieldInfo.GetCustomAttributes(typeof(EnumValue), false) as EnumValue[];
            if (attributes.Length > 0)
            {
                stringvalue = attributes[0].Value;
            }
            return stringvalue;
        }
    }
}
