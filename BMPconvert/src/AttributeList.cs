using System;
using System.Collections.Generic;

namespace BMPconvert
{
    /// <summary>
    /// An attribute that holds a list of attributes. For a parsed tag, Name is the tag's name and
    /// Value the text after it.
    /// </summary>
    public class AttributeList : Attribute
    {
        protected List<Attribute> m_list = new List<Attribute>();

        public List<Attribute> List
        {
            get { return m_list; }
        }

        public int Count
        {
            get { return m_list.Count; }
        }

        public void Add(Attribute a)
        {
            m_list.Add(a);
        }

        public void Clear()
        {
            m_list.Clear();
        }

        /// <summary>
        /// Gives the attribute of that name the value, or appends it when there is none.
        /// </summary>
        public void Set(string name, string value)
        {
            Attribute a = this[name];
            if (a == null)
            {
                Add(new Attribute(name, value, '\0'));
            }
            else
            {
                a.Value = value;
            }
        }

        /// <summary>
        /// Answers null past the end, so a loop can stop on the first null.
        /// </summary>
        public Attribute this[int index]
        {
            get
            {
                if (index < 0 || index >= m_list.Count)
                {
                    return null;
                }
                return m_list[index];
            }
        }

        /// <summary>
        /// The attribute of that name, or null. Names are compared without regard to case, as in
        /// HTML.
        /// </summary>
        public Attribute this[string name]
        {
            get
            {
                foreach (Attribute a in m_list)
                {
                    if (String.Compare(a.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return a;
                    }
                }
                return null;
            }
        }
    }
}
