// The control channel factory imports this namespace and its parent (spelt as written there) but
// uses no type of them; the declaration keeps the imports valid.
namespace Shared.Client.WireProcotol.ControlChannel.Request
{
}
