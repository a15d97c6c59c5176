using Newtonsoft.Json;

namespace RentaLia.Server.Commands.Shared
{
	public class AsyncCommandProcessingResponse
	{
		[JsonProperty]
		public long ProcessedCommandsCount { get; private set; }
		[JsonProperty]
		public string EncodedServerNotifications { get; private set; }
	}
}
