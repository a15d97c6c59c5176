using System;

namespace RentaLia.Client.Commands
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class RegisterNotificationAttribute : Attribute
	{
		public RegisterNotificationAttribute(int code)
		{
			Code = code;
		}

		public int Code { get; private set; }
	}
}
