namespace RentaLia.Server.Commands.Shared
{
	public interface ICommandResponse
	{
	}
}
