// Stand-in for Full Inspector's fiSettingsProcessor: a class that adjusts fiSettings in its Process().
namespace FullInspector
{
    public interface fiSettingsProcessor
    {
        void Process();
    }
}
