// Namespaces that some scripts name in a using directive but that hold no type of their own.
namespace GalneZa.Pebble.Client.Messages
{
}

namespace GalneZa.Pebble.Client.Data.PlayerData
{
}

namespace GalneZa.Pebble.Client.UI.MonoBehaviourLib
{
}

namespace GalneZa.Pebble.Client.Game.UI.Popups
{
}
