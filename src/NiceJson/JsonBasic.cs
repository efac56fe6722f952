using System;

namespace NiceJson
{
    /// <summary>
    /// Wraps one plain value (string, bool, number or null) as a JSON leaf node.
    /// </summary>
    [System.Serializable]
    public class JsonBasic : JsonNode
    {
        private object m_value;
        
        public JsonBasic(object value)
        {
            m_value = value;
        }
        
        /// <summary>
        /// A Basic Object containing the Value
        /// </summary>
        public object ValueObject
        {
            get
            {
                return m_value;
            }
        }

        public override string ToString()
        {
            return m_value == null ? STRING_LITERAL_NULL : m_value.ToString();
        }

        /// <summary>
        /// Returns the Value as a Json Interpreted String
        /// This means: If it's a string, it returns it surrounded in quotes
        /// </summary>
        public override string ToJsonString()
        {
            // Null is tested first, so the type checks below never see a null value.
            if (m_value == null)
            {
                return STRING_LITERAL_NULL;
            }
            else if (m_value is string)
            {
                // It's a string
                return (Char)34 + EscapeString(m_value.ToString()) + ((Char)34);
            }
            else if (m_value is bool)
            {
                // Booleans use the literals because bool.ToString() gives "True"/"False", which
                // JSON does not accept.
                if ((bool)m_value)
                    return STRING_LITERAL_TRUE;
                else
                    return STRING_LITERAL_FALSE;
            }
            else
            {
                // It's another type. Return it's plain value, a number with the invariant decimal point
                return Convert.ToString(m_value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

    }
}
