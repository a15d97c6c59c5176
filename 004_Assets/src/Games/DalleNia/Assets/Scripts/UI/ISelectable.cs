namespace DalleNia.UI
{
	public interface ISelectable
	{
		bool Selected { get; set; }
		bool Activated { get; set; }
	}
}
