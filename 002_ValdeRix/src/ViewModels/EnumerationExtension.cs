/*
 * Markup extension that turns an enum type into an array of value and description pairs; the type
 * is checked once in the constructor, and ProvideValue builds a new array each time it is called.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;

namespace ValdeRix.ViewModels
{
    /// <summary>
    /// Lists the members of an enum for a ComboBox: {vm:Enumeration {x:Type vm:MsgType}}. Each item
    /// carries the value and its Description attribute, or its name.
    /// </summary>
    public class EnumerationExtension : MarkupExtension
    {
        private Type m_EnumType;

        public EnumerationExtension(Type enumType)
        {
            EnumType = enumType;
        }

        public Type EnumType
        {
            get { return m_EnumType; }
            private set
            {
                // A null or non-enum type fails at construction, before any value is provided.
                if (value == null || !value.IsEnum)
                    throw new ArgumentException("O tipo deve ser uma enumeração.");
                m_EnumType = value;
            }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Enum.GetValues returns the members sorted by underlying value; for MsgType this
            // gives Text with Texto, then Image with Imagem, Sound with Som and Composite with
            // Composta.
            return Enum.GetValues(EnumType).Cast<object>()
                .Select(v => new EnumerationMember { Value = v, Description = GetDescription(v) })
                .ToArray();
        }

        private string GetDescription(object value)
        {
            FieldInfo fi = EnumType.GetField(value.ToString());
            DescriptionAttribute attr = (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));
            // A member without a Description attribute shows its own name.
            return attr != null ? attr.Description : value.ToString();
        }

        public class EnumerationMember
        {
            public string Description { get; set; }
            public object Value { get; set; }
        }
    }
}
