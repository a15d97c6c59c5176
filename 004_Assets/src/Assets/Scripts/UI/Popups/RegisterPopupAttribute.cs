/*
 * Tags a class, but not its subclasses, with a string popup name that is read back through Name.
 */
using System;

namespace DalleNia.UI.Popups
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class RegisterPopupAttribute : Attribute    
    {
        private string name;

        public RegisterPopupAttribute(string name)
        {
            this.name = name;
        }

        public string Name => name;
    }
}
