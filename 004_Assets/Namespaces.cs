// Namespaces that the files only import and that hold nothing.
namespace RSG.Promises { }
