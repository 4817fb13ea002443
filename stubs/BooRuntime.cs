// Stand-in for the Boo runtime (Boo.Lang.Runtime) that UnityScript's compiled scripts call: string
// concatenation.
namespace Boo.Lang.Runtime
{
    public static class RuntimeServices
    {
        public static string op_Addition(string lhs, object rhs) => lhs + rhs;
    }
}
