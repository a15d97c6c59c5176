using System;

namespace RentaLia.Client.Commands
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class RegisterExternalStateAttribute : Attribute
    {
        public RegisterExternalStateAttribute(int externalStateCode)
        {
            ExternalStateCode = externalStateCode;
        }

        public int ExternalStateCode { get; private set; }
    }
}
