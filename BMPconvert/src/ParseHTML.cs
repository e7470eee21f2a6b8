using System;
using System.Collections.Generic;

namespace BMPconvert
{
    public class ParseHTML : Parse
    {
        /// <summary>
        /// Returns the parsed tag with a copy of all of its attributes.
        /// </summary>
        /// <returns>Attribute list containing the tag in this class</returns>
        public AttributeList GetTag()
        {
            AttributeList newTag = new AttributeList();

            newTag.Name = m_tag;
            newTag.Value = m_value;

            foreach (Attribute tag in List)
            {
                newTag.Add((Attribute)tag.Clone());
            }

            return newTag;
        }

        public string BuildTag()
        {
            string newTag = "<";

            newTag += m_tag;

            // Stops at the first null attribute. This assumes the indexer returns null past the
            // end rather than throwing.
            for (int i=0; this[i] != null; ++i)
            {
                newTag += " ";

                // An attribute with no value is written as just its name, wrapped in its delimiter
                // if it has one.
                if (this[i].Value == null)
                {
                    if (this[i].Delim != '\0')
                    {
                        newTag += this[i].Delim;
                    }

                    newTag += this[i].Name;

                    if (this[i].Delim != '\0')
                    {
                        newTag += this[i].Delim;
                    }
                }
                else
                {
                    newTag += this[i].Name;

                    if (this[i].Value != null)
                    {
                        newTag += "=";

                        if (this[i].Delim != '\0')
                        {
                            newTag += this[i].Delim;
                        }

                        // The other quote must be placed if using literal
                        newTag += this[i].Value;

                        if (this[i].Delim != '\0')
                        {
                            newTag += this[i].Delim;
                        }
                    }
                }
            }

            newTag += ">";

            return newTag;
        }

        protected void ParseTag()
        {
            m_tag = "";

            Clear();

            // "<!--" starts a comment. Its text is kept in the tag name, minus carriage returns,
            // and no attributes are parsed.
            if (GetCurrentChar() == '!' && GetCurrentChar(1) == '-' && GetCurrentChar(2) == '-')
            {//Process comment tag. Skips all conversions.
                while (!Eof())//While not end of string
                {
                    //termination marker
                    if (GetCurrentChar() == '-' && GetCurrentChar(1) == '-' && GetCurrentChar(2) == '>')
                    {
                        break; //end of comment tag
                    }
                    if (GetCurrentChar() != '\r')
                    {
                        m_tag += GetCurrentChar();
                    }

                    Advance();
                }
                // Adds back the closing "--" that the loop stopped before. The three Advance calls
                // then step past "-->".
                m_tag += "--";
                Advance(); //Movement to the end of tag
                Advance(); //skip - character
                Advance(); //skip - character
                ParseDelim = '\0';
                return;
            }
            else
            {
                /* Go through tag until whitespace found */
                while (!Eof() && !IsWhiteSpace(GetCurrentChar()) && (GetCurrentChar() != '>'))
                {
                    m_tag += GetCurrentChar();
                    Advance();
                }
            }

            EatWhiteSpace();

            /* Parse attributes of the tag until > */
            while (GetCurrentChar() != '>')
            {
                ParseName = "";
                ParseValue = "";
                ParseDelim = '\0';

                ParseAttributeName();

                // Check if there is a value with this attribute
                if (GetCurrentChar() == '>')
                {
                    AddAttribute();

                    break;
                }

                ParseAttributeValue();

                AddAttribute();
            }

            // After the tag, text up to the next '<' becomes its value, with line breaks dropped.
            Advance();  // skip >

            /* The value will be the text the "tag" has that is outside the tags < >*/
            EatWhiteSpace();

            m_value = "";

            while (GetCurrentChar() != '<' && !Eof())
            {

                if (GetCurrentChar() != '\r' && GetCurrentChar() != '\n')
                {
                    m_value += GetCurrentChar();
                }

                Advance();
            }
        }

        public char Parse()
        {
            if (GetCurrentChar() == '<')
            {
                Advance();//Advance to next element

                // Check if this is a tag
                char tag = System.Char.ToUpper(GetCurrentChar());

                // Only a letter, '!' or '/' after '<' starts a tag. Anything else, for example "<
                // 5", is returned as a plain character: the '<' now, the next one on the next call.
                if ((tag >= 'A' && tag <= 'Z') || tag == '!' || tag == '/')
                {
                    ParseTag();
                }
                else
                {
                    //Was not a HTML tag but regular string
                    return ('<');
                }
            }
            else
            {
                return (AdvanceCurrentChar());
            }

            // A parsed tag returns '\0'. Any other return value is a plain text character.
            return ('\0');
        }
    }
}
