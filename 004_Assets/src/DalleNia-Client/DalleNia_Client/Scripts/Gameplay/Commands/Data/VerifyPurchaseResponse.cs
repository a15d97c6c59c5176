using RentaLia.Server.Commands.Shared;

namespace DalleNia.Server
{
    public class VerifyPurchaseResponse : ICommandResponse
    {
    }
}
