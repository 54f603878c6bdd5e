using System;

namespace Rentara.Domain
{
        #region NBAttribute Class

        /// <summary>
        /// An attribute is a name value pair associated with a Rentara or Provider component, such as a Site or Asset 
        /// </summary>
        [Serializable()]
        public class NBAttribute : NBObject, INameValue
        {
            #region Private variables

            private AttributeType m_type = AttributeType.USER;
            private string m_value;
            private int m_order;
            #endregion

            #region Getters and Setters
            /// <summary>
            /// The type of the attribute (built in, system, public user defined, or private user defined)
            /// </summary>
            public AttributeType Type { get { return m_type; } set { m_type = value; } }
            /// <summary>
            /// The attribute value
            /// </summary>
            public string Value { get { return m_value; } set { m_value = value; } }
            /// <summary>
            /// The default ordering for UI presentation.  If value is not specified it everything else the same it will be ordered by name
            /// </summary>
            public int Order { get { return m_order; } set { m_order = value; } }
        #endregion

        #region Constructors
        public NBAttribute()
        {
            // Id -1 distinguishes a default-constructed attribute from one created with an
            // explicit id.
            Id = -1;
            // int.MaxValue places attributes without an explicit order after all ordered ones, so
            // among them name alone decides.
            Order = int.MaxValue;
        }
        public NBAttribute(int id, AttributeType type, string name, string description, int order) : base( id, name, description )
        {
            Type = type;
            Order = order;
        }
        public NBAttribute Clone()
        {
            // Value is not a constructor argument, so it has to be copied separately or the clone
            // would have a null value.
            NBAttribute clone = new NBAttribute(Id, Type, Name, Description, Order);
            clone.Value = Value;
            return clone;
        }

        #endregion

    }
        #endregion

}
