/*
 * Extends NBObject with an integer IsActive value, 0 by default, that the constructor and Clone
 * carry along; both constructors are protected, so instances come only from derived classes or
 * from Clone.
 */
using System;

namespace Rentara.Domain
{
    // GenSelectObject
    // has Id, Name (displayed) and IsActive
    [Serializable]
    public class GenSelectObject : NBObject
    {
        private int m_isActive = 0;

        public virtual int IsActive
        {
            get
            {
                return m_isActive;
            }
            set
            {
                m_isActive = value;
            }
        }

        protected GenSelectObject()
        {
        }

        protected GenSelectObject(int id, string name, string desc, int isActive)
            : base(id, name, desc)
        {
            IsActive = isActive;
        }

        /// <summary>
        /// Declared new rather than override, so a call through an NBObject-typed reference runs
        /// NBObject.Clone, which leaves out IsActive.
        /// </summary>
        public new virtual GenSelectObject Clone()
        {
            GenSelectObject retVal = new GenSelectObject();

            retVal.Id = this.Id;
            retVal.Name = this.Name;
            retVal.Description = this.Description;
            retVal.IsActive = this.IsActive;
            return retVal;
        }
    }
}
