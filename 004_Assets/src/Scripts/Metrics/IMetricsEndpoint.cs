using System;

namespace RentaLia.BI.Endpoints
{
	public interface IMetricsEndpoint
	{
		bool RequestPending { get; }

		int MaximumDataSize { get; }

		void send(string data, Action<Exception> callback);
	}
}
