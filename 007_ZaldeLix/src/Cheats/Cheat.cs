/*
 * Immutable record of one cheat: its display name, its category, a dotted location string for
 * messages, and the reflected method that Invoke calls.
 */
using System.Reflection;

namespace ZaldeLix.Cheats
{
    public readonly struct Cheat
    {
        public string Name => name;
        public string Category => category;
        public string Location => location;

        private readonly string name;
        private readonly string category;
        private readonly string location;
        private readonly MethodInfo methodInfo;

        public Cheat(string name, string category, MethodInfo methodInfo)
        {
            this.name = name;
            this.category = category;
            this.methodInfo = methodInfo;
            // Location is built once here. For example, type Game.Debug and method AddGold give
            // "Game.Debug.AddGold". A null methodInfo throws at this line.
            this.location = methodInfo.DeclaringType.FullName + "." + methodInfo.Name;
        }
        
        public void Invoke()
        {
            // No target and no arguments are passed, so only static parameterless methods can run;
            // any other signature makes MethodInfo.Invoke throw.
            methodInfo.Invoke(null, null);
        }
    }
}
