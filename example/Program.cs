// Does the host program's part: it creates the plug-in's class by name and makes its four calls.
namespace Example {
    using System;
    using System.Reflection;

    internal static class Program {

        private static void Main() {
            Assembly plugin = Assembly.Load("ELectricalTrench");
            Type type = plugin.GetType("Subassembly.ELectricalTrench", true);
            object part = Activator.CreateInstance(type);
            foreach (string name in new string[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" }) {
                type.GetMethod(name).Invoke(part, null);
            }
        }
    }
}
