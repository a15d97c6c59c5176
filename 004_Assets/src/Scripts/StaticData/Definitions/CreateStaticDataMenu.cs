/*
 * Attribute for classes only, not inherited by subclasses, that carries an optional group name.
 */
using System;

namespace DalleNia
{    
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class CreateStaticDataMenuAttribute : Attribute
    {
        private string groupName;
        /// <summary>
        /// The group name is null when none is given.
        /// </summary>
        public CreateStaticDataMenuAttribute(string groupName = null)
        {
            this.groupName = groupName;
        }

        public string GroupName
        {
            get { return groupName; }
        }
    }
}
