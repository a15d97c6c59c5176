namespace RentaLia.Client.Commands
{
    using RentaLia.Server.Commands.Shared;

    public interface IClientImmediateCommand<T> : ICodedSerializable
        where T : ICommandResponse
    {
        ValidationCode Validate(GameContext context);
        void Process(T response, GameContext context);
    }
}
