/*
 * Supplies the shared Id, Name and Description base for domain objects; all three are virtual, Id
 * defaults to 0, and the protected constructors mean instances come from subclasses or from Clone.
 */
using System;

namespace Rentara.Domain
{
    // NBObject has Id, Name & Description
    [Serializable]
    public class NBObject
    {
        private int   m_id         = 0;
        private string  m_name;
        private string  m_description;

        public virtual int Id
        {
            get
            {
                return m_id;
            }
            set
            {
                m_id = value;
            }
        }

        public virtual string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        public virtual string Description
        {
            get
            {
                return m_description;
            }
            set
            {
                m_description = value;
            }
        }

        protected NBObject()
        {
        }

        protected NBObject(int id, string name, string desc)
        {
            Id = id;
            Name = name;
            Description = desc;
        }

        /// <summary>
        /// Always builds a plain NBObject whatever the runtime type, so members added by a subclass
        /// are not copied unless that subclass supplies its own copy method.
        /// </summary>
        public virtual NBObject Clone()
        {
            NBObject retVal = new NBObject();

            retVal.Id = this.Id;
            retVal.Name = this.Name;
            retVal.Description = this.Description;
            return retVal;
        }
    }
}
