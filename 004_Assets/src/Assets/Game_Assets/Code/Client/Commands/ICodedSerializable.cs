namespace RentaLia.Server.Commands.Shared
{
	public interface ICodedSerializable
	{
		int Code { get; }
	}
}
