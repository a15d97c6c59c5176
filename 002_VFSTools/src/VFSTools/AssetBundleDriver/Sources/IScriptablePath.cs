public interface IScriptablePath {
    string ScriptableObjectPath { get; }
}
