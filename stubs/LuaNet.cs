// Stand-in for the framework's Lua binding LuaNet: hands on to the NLua package, which runs real Lua.
using System;
using System.Reflection;

namespace LuaNet
{
    /// <summary>
    /// One Lua state.
    /// </summary>
    public class NLua : IDisposable
    {
        internal readonly global::NLua.Lua State = new global::NLua.Lua();

        /// <summary>
        /// Runs the file and returns what its chunk returns, or null when it returns nothing.
        /// </summary>
        public object[] DoFile(string fileName)
        {
            object[] results = this.State.DoFile(fileName);
            return results != null && results.Length > 0 ? results : null;
        }

        /// <summary>
        /// A global by its name.
        /// </summary>
        public object this[string name]
        {
            get { return this.State[name]; }
            set { this.State[name] = value; }
        }

        public static bool IsLuaFunction(object obj)
        {
            return obj is global::NLua.LuaFunction;
        }

        public object[] CallFunction(object function, params object[] args)
        {
            return ((global::NLua.LuaFunction)function).Call(args);
        }

        public void Dispose()
        {
            this.State.Dispose();
        }
    }

    public static class LUA_CLR
    {
        /// <summary>
        /// Puts the public static methods of the type into a Lua table named tag.
        /// </summary>
        public static void RegistFunctionsWithTag(NLua lua, Type type, string tag)
        {
            lua.State.NewTable(tag);
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                lua.State.RegisterFunction(tag + "." + method.Name, method);
            }
        }
    }
}
