namespace RentaLia.BI
{
	// In the order the queues are sent: the first non-empty queue goes first.
	public enum MetricsPriority
	{
		High,
		Normal,
		Low,
	}
}
