// Namespaces that files import but that hold no types; declaring them lets those imports compile.
namespace Replay.Core { }
namespace Replay._Core.JSON { }
namespace Replay.ReplayExport.Static { }
namespace Replay.ReplayExport.Interface { }
namespace Replay.ReplayExport.Event { }
namespace Replay.Integrations { }
namespace ReplayLoader.Patches { }
