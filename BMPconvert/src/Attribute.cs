using System;

namespace BMPconvert
{
    /// <summary>
    /// One HTML attribute: its name, its value and the quote that was around the value ('\0' for
    /// none).
    /// </summary>
    public class Attribute : ICloneable
    {
        public string Name;
        public string Value;
        public char Delim;

        public Attribute()
            : this("", "", '\0')
        {
        }

        public Attribute(string name, string value, char delim)
        {
            Name = name;
            Value = value;
            Delim = delim;
        }

        public virtual object Clone()
        {
            return new Attribute(Name, Value, Delim);
        }
    }
}
