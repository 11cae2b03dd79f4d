// KRSetting.cs   

using System;

namespace Zebra.KR
{
    public interface IKRSetting
    {
        /// <summary>
        /// String representation of field name
        /// </summary>
        string Setting();

        /// <summary>
        /// String representation of field value
        /// </summary>
        string Value();

        /// <summary>
        /// If the underlying value is numeric, then you can 
        /// retrieve it using this method.
        /// </summary>
        /// <returns>The field value as an integer</returns>
        int NumericValue();
    }

    /// <summary>
    /// One named printer setting. Its value is stored as given and converted only when read.
    /// </summary>
    internal sealed class KRSetting : IKRSetting
    {
        private string m_setting;
        /// <summary>
        /// Kept as object so NumericValue can convert it. The constructor and SetValue store
        /// strings only.
        /// </summary>
        private object m_value;

        public KRSetting(KRSettings settings, string setting, string value)
        {
            m_setting = setting;
            m_value = value;
        }

        public string Setting()
        {
            return m_setting;
        }

        /// <summary>
        /// String representation of field value
        /// </summary>
        public string Value()
        {
            return m_value.ToString();
        }

        /// <summary>
        /// If the underlying value is numeric, then you can 
        /// retrieve it using this method.
        /// </summary>
        /// <returns>The field value as an integer</returns>
        public int NumericValue()
        {
            // Convert.ToInt32 throws FormatException for non-numeric text and OverflowException
            // beyond the Int32 range.
            return Convert.ToInt32(m_value);
        }

        //functions to be used by KRSettings for parameter updates
        internal void SetValue(String value)
        {
            m_value = value;
        }
    }
}
