// Stand-in for the proxy template that the host program ships in its own folder: the plug-in
// fills in its placeholders and compiles it; each call prints one line naming the call.
namespace Autodesk.SubassemblyComposer.CivilRuntime {
    using System;

    public class %SubassemblyClassName_Proxy% {

        public %SubassemblyClassName_Proxy%() {
        }

        public void Draw() {
            Console.WriteLine("Draw: %XamlFileName_Proxy% %Version_Proxy%");
        }

        public void GetLogicalNames() {
            Console.WriteLine("GetLogicalNames: %XamlFileName_Proxy% %Version_Proxy%");
        }

        public void GetInputParameters() {
            Console.WriteLine("GetInputParameters: %XamlFileName_Proxy% %Version_Proxy%");
        }

        public void GetOutputParameters() {
            Console.WriteLine("GetOutputParameters: %XamlFileName_Proxy% %Version_Proxy%");
        }
    }
}
