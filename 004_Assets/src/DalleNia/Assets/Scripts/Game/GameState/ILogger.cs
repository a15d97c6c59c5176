namespace DalleNia.State
{
    public interface ILogger
    {
    }
}
