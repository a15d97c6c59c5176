using System;
using RentaLia.Server.Commands.Shared;
using Newtonsoft.Json;

namespace RentaLia.Client.Commands
{
	public interface IClientAsyncCommand : ICodedSerializable
	{
		[JsonProperty]
		DateTime CommandTime { get; }

		ValidationCode Validate(GameContext context);
		void Process(GameContext context);
	}
}
