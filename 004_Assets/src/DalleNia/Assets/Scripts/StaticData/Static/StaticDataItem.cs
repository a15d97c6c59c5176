namespace DalleNia
{
    public interface StaticDataItem<G, V>
    {
        G gameData { get; set; }
        V viewData { get; set; }
    }
}
