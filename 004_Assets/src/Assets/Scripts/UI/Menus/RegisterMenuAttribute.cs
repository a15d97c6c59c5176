/*
 * Tags a class, but not its subclasses, with a string menu name that is read back through Name.
 */
using System;

namespace DalleNia.UI.Menus
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class RegisterMenuAttribute : Attribute    
    {
        private string name;

        public RegisterMenuAttribute(string name)
        {
            this.name = name;
        }

        public string Name => name;
    }
}
