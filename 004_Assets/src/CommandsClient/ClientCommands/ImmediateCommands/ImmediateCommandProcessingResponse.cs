namespace RentaLia.Server.Commands.Shared
{
	using Newtonsoft.Json;

	public class ImmediateCommandProcessingResponse
	{
		[JsonProperty]
		public bool IsError { get; private set; }
		[JsonProperty]
		public string Response { get; private set; }
		[JsonProperty]
		public string EncodedServerNotifications { get; private set; }
	}
}
