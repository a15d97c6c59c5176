// Outside namespaces that the game's files import and use nothing from.
namespace Ninject { }
namespace OdinSerializer { }
namespace SFB { }
namespace Sirenix.Utilities { }
namespace UIKit { }
