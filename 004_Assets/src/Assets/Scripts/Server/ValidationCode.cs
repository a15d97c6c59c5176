namespace RentaLia.Server.Commands.Shared
{
    public class ValidationCode
    {
        public ValidationCode(string name, bool shouldProcessCommand)
        {
            Name = name;
            ShouldProcessCommand = shouldProcessCommand;
        }

        public string Name { get; private set; }
        public bool ShouldProcessCommand { get; private set; }
    }
}
