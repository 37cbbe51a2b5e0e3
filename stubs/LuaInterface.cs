// Stand-in for the LuaInterface scripting bridge: the project only names its namespace, which
// this placeholder type makes exist.
namespace LuaInterface
{
    internal static class LuaInterfacePlaceholder
    {
    }
}
