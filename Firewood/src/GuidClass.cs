using System;

namespace Firewood
{
    /// <summary>
    /// Represents a standardized globally unique identifier class.
    /// </summary>
    public class GuidClass : ICloneable
    {
        /// <summary>
        /// Default constructor. Generates a new GUID for the object created.
        /// </summary>
        public GuidClass()
        {
            // Held as text in the standard hyphenated form that the Guid conversion below parses
            // back.
            this.Value = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Gets or sets the GUID value.
        /// </summary>
        public string Value { get; set; }

        public static implicit operator Guid(GuidClass obj)
        {
            // Throws when Value is null or is not a valid GUID string.
            return new Guid(obj.Value);
        }

        public static implicit operator GuidClass(Guid obj)
        {
            return new GuidClass() 
            {
                Value = obj.ToString()
            };
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public override bool Equals(object obj)
        {
            GuidClass item = obj as GuidClass;

            if (item == null)
            {
                return false;
            }

            // Compares by text, so equal GUIDs written in a different case or format are not equal
            // here.
            return this.Value.Equals(item.Value);
        }

        /// <summary>
        /// The null checks use reference comparisons so this operator never calls itself.
        /// </summary>
        public static bool operator ==(GuidClass a, GuidClass b)
        {
            // If both are null, or both are same instance, return true.
            if (System.Object.ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            // Return true if the fields match:
            return a.Value == b.Value;
        }

        public static bool operator !=(GuidClass a, GuidClass b)
        {
            return !(a == b);
        }

        public override int GetHashCode()
        {
            // A null Value hashes to 0, in line with Equals for two null values.
            return Value != null ? Value.GetHashCode() : 0;
        }

        
    }    
}
