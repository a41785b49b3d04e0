// Stand-in for the Symbol scanner SDK: the base of the parameter objects, results and attributes.
using System;

namespace Symbol
{
    public class API
    {
    }

    public enum Results
    {
        SUCCESS
    }
}

namespace Symbol.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyNameAttribute : Attribute
    {
        public string s;

        public PropertyNameAttribute(string s)
        {
            this.s = s;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyRangeAttribute : Attribute
    {
        public int min;
        public int max;

        public PropertyRangeAttribute(int min, int max)
        {
            this.min = min;
            this.max = max;
        }
    }
}
