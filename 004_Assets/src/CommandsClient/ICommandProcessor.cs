namespace RentaLia.Client.Commands
{
    using RentaLia.Server.Commands.Shared;
    using System;

    public interface ICommandProcessor
    {
        byte[] serialize();
        void Process(UnityWebResponse response, GameContext context);
        void Reject(Exception e);
    }
}
