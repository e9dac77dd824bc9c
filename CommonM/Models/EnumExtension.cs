/*
 * Turns an enum value into its Description text, falling back to the value's name.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace CommonM.Models
{
    public static class EnumExtension
    {
        /// <summary>
        /// Finds the member named by ToString and returns its first DescriptionAttribute;
        /// PaymentTypeEnum.Cash gives Gotówka, while an undefined (PaymentTypeEnum)7 matches no
        /// member and returns "7".
        /// </summary>
        public static string GetDescription(this Enum genericEnum)
        {
            System.Reflection.MemberInfo[] memberInfo = genericEnum.GetType().GetMember(genericEnum.ToString());
            if (memberInfo != null && memberInfo.Length > 0)
            {
                object[] attributes = memberInfo[0].GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
                if (attributes != null && attributes.Count() > 0)
                {
                    return ((System.ComponentModel.DescriptionAttribute)attributes.ElementAt(0)).Description;
                }
            }
            return genericEnum.ToString();
        }
    }
}
