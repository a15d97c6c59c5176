namespace DalleNia.UI.Menus
{
    public static class IntExtensions
    {
        public static string Format(this int value)
        {
            return value.ToString("N0");
        }
    }
}
