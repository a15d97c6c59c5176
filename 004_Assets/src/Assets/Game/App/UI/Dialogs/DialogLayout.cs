namespace DalleNia.UI.Dialogs
{
	public enum DialogLayout
	{
		NONE,
		LEFT,
		RIGHT
	}
}
