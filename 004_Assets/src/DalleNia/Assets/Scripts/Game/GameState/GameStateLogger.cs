namespace DalleNia.State
{
    public class GameStateLogger : ILogger
    {
    }
}
