/*
 * Pairs a numeric code with its JSON body, for both commands and server notifications.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RentaLia.Server.Commands.Shared
{
	public class CommandPair
	{
		public int code;
		public JObject command;
	}
}
