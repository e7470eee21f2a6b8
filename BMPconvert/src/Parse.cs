using System;

namespace BMPconvert
{
    /// <summary>
    /// Reads Source one character at a time. ParseHTML builds tags on it; the attributes of the
    /// current tag are held in this list.
    /// </summary>
    public class Parse : AttributeList
    {
        private string m_source = "";
        private int m_idx = 0;
        // The tag being parsed and the text that follows it.
        public string m_tag = "";
        public string m_value = "";
        // The attribute being parsed, as AddAttribute stores it.
        public string ParseName = "";
        public string ParseValue = "";
        public char ParseDelim = '\0';

        /// <summary>
        /// Setting the text starts reading it from the beginning.
        /// </summary>
        public string Source
        {
            get { return m_source; }
            set
            {
                m_source = value;
                m_idx = 0;
            }
        }

        public bool Eof()
        {
            return m_idx >= m_source.Length;
        }

        public char GetCurrentChar()
        {
            return GetCurrentChar(0);
        }

        /// <summary>
        /// The character peek places ahead, or '\0' past the end.
        /// </summary>
        public char GetCurrentChar(int peek)
        {
            if (m_idx + peek < m_source.Length)
            {
                return m_source[m_idx + peek];
            }
            return '\0';
        }

        public void Advance()
        {
            m_idx++;
        }

        public char AdvanceCurrentChar()
        {
            char ch = GetCurrentChar();
            Advance();
            return ch;
        }

        public static bool IsWhiteSpace(char ch)
        {
            return "\t\n\r ".IndexOf(ch) != -1;
        }

        public void EatWhiteSpace()
        {
            while (!Eof() && IsWhiteSpace(GetCurrentChar()))
            {
                Advance();
            }
        }

        /// <summary>
        /// Reads a name up to white space, '=' or '&gt;' into ParseName.
        /// </summary>
        public void ParseAttributeName()
        {
            EatWhiteSpace();
            while (!Eof() && !IsWhiteSpace(GetCurrentChar()) && GetCurrentChar() != '=' && GetCurrentChar() != '>')
            {
                ParseName += AdvanceCurrentChar();
            }
            EatWhiteSpace();
        }

        /// <summary>
        /// Reads "=value", "=\"value\"" or "='value'" into ParseValue and the quote into
        /// ParseDelim. Without '=' the value is left as it was.
        /// </summary>
        public void ParseAttributeValue()
        {
            if (GetCurrentChar() != '=')
            {
                return;
            }
            Advance();
            EatWhiteSpace();
            if (GetCurrentChar() == '"' || GetCurrentChar() == '\'')
            {
                ParseDelim = AdvanceCurrentChar();
                while (!Eof() && GetCurrentChar() != ParseDelim)
                {
                    ParseValue += AdvanceCurrentChar();
                }
                Advance(); // skip the closing quote
            }
            else
            {
                while (!Eof() && !IsWhiteSpace(GetCurrentChar()) && GetCurrentChar() != '>')
                {
                    ParseValue += AdvanceCurrentChar();
                }
            }
            EatWhiteSpace();
        }

        public void AddAttribute()
        {
            Add(new Attribute(ParseName, ParseValue, ParseDelim));
        }
    }
}
