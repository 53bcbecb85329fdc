/*
 * Stand-in for the game's namespaces that the mod imports but takes no type from: one empty
 * placeholder each, so the imports resolve.
 */
namespace Il2CppContent.Scripts.Extras.Encyclopedia { public sealed class Placeholder { } }
namespace Il2CppContent.Scripts.Instances.Services { public sealed class Placeholder { } }
namespace Il2CppContent.Scripts.Instances.Spawners.Scenic { public sealed class Placeholder { } }
namespace Il2CppContent.Scripts.Managers.Wave_Spawning.Arrangement { public sealed class Placeholder { } }
namespace Il2CppContent.Scripts.Pooling.Scenery { public sealed class Placeholder { } }
namespace Il2CppContent.Scripts.SharedLogic.EntityFiltering { public sealed class Placeholder { } }
namespace Il2CppContent.Scripts.UI.Chips { public sealed class Placeholder { } }
namespace Il2CppContent.Scripts.UI.Screens { public sealed class Placeholder { } }
namespace Il2CppContent.Scripts.UI.Menus.LevelSelection { public sealed class Placeholder { } }
namespace Il2CppContent.Scripts.Utils.Native_Commons.Themes { public sealed class Placeholder { } }
namespace Il2CppContent.Scripts.Utils.Native_Commons.Snippets { public sealed class Placeholder { } }
namespace Il2CppContent.UI.Widgets.CollectibleButton.Scripts { public sealed class Placeholder { } }
namespace Il2CppMultiplayer.Scripts.Instances.Services { public sealed class Placeholder { } }
namespace Il2CppMultiplayer.Scripts.Managers.Multiplayer { public sealed class Placeholder { } }
namespace Il2CppMultiplayer.Scripts.MultiplayerUI.Matchmaking { public sealed class Placeholder { } }
namespace Il2CppMultiplayer.Scripts.MultiplayerUI.Matchmaking.Helpers { public sealed class Placeholder { } }
namespace Il2CppMultiplayer.Scripts.Utils { public sealed class Placeholder { } }
namespace Il2CppMultiplayer.Scripts.Utils.Network { public sealed class Placeholder { } }
namespace Il2CppMultiplayer.Scripts.Utils.Network.Messages { public sealed class Placeholder { } }
namespace Il2CppMultiplayer.ThirdParty.AutoMirror.Mirror { public sealed class Placeholder { } }
