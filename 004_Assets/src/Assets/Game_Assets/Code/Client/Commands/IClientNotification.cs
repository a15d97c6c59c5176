using RentaLia.Server.Commands.Shared;

namespace RentaLia.Client.Commands
{
	public interface IClientNotification : ICodedSerializable
	{
		void Process(GameContext context);
	}
}
