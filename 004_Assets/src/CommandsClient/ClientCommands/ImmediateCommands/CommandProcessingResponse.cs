/*
 * Server reply that carries a count and a response string, both set once in the constructor and
 * exposed to JSON.
 */
namespace RentaLia.Server.Commands.Shared
{
	using Newtonsoft.Json;

	internal class CommandProcessingResponse
	{
		public CommandProcessingResponse(int count, string data)
		{
			Count = count;
			ResponseData = data;
		}

		[JsonProperty]
		public int Count { get; private set; }
		[JsonProperty]
		public string ResponseData { get; private set; }
	}
}
