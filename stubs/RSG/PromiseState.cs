// Stand-in for RSG's PromiseState (RSG promises library).
namespace RSG
{
    public enum PromiseState
    {
        Pending,
        Rejected,
        Resolved
    }
}
