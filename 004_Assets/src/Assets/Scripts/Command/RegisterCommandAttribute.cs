using System;

namespace RentaLia.Client.Commands
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class RegisterCommandAttribute : Attribute
	{
		public RegisterCommandAttribute(int code, string name)
		{
			Code = code;
			Name = name;
		}

		public int Code { get; private set; }
		public string Name { get; private set; }
	}
}
