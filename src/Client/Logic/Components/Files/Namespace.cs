// The login-step factory imports this namespace but uses no type of it; the declaration keeps
// the import valid.
namespace Shared.Client.Logic.Components.Files
{
}
