public interface IResettable
{
	void OnReset();
}
