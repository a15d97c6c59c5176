namespace RentaLia.Server.Commands.Shared
{
	public class ErrorResponse
	{
		public string message;
	}
}
