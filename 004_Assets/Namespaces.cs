// Namespaces that the files only import and that hold nothing.
namespace RSG.Promises { }
namespace Ninject { }
namespace OdinSerializer { }
namespace SFB { }
namespace Sirenix.Utilities { }
namespace DG.Tweening.Plugins.Options { }
namespace UnityEngine.Assertions { }
namespace UnityEngine.Scripting { }
namespace UnityEngine.U2D { }
