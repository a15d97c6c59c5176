namespace RentaLia.Client.Commands
{
	public interface IDeserializationPostProcessor
	{
		void PostProcess();
	}
}
