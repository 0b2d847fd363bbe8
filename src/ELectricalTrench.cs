/*
 * Builds a proxy assembly at runtime from a text template and forwards calls to it through
 * reflection. The static constructor decides whether the proxy DLL beside this assembly must be
 * regenerated, compiles it from the template if so, and then loads it. Loading caches one shared
 * proxy instance and four MethodInfo objects in static fields. Every public instance method
 * invokes one cached method on that shared instance, so all instances of this class share the same
 * proxy state.
 */
namespace Subassembly {
    using System;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using Microsoft.CSharp;
    using System.CodeDom.Compiler;
    
    
    internal class ELectricalTrench {
        
        private static object _subassemblyProxy;
        
        private static System.Reflection.MethodInfo _DrawMethod;
        
        private static System.Reflection.MethodInfo _GetLogicalNamesMethod;
        
        private static System.Reflection.MethodInfo _GetInputParametersMethod;
        
        private static System.Reflection.MethodInfo _GetOutputParametersMethod;
        
        /// <summary>
        /// Runs once, before the first use of the class, so any compile and load cost is paid at
        /// that point.
        /// </summary>
        static ELectricalTrench() {
            _subassemblyProxy = null;
            _DrawMethod = null;
            _GetLogicalNamesMethod = null;
            _GetInputParametersMethod = null;
            _GetOutputParametersMethod = null;
            string currentAssemblyPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string proxyDllFilePath = Path.Combine(currentAssemblyPath, "f7bd8c7f34ec4e95887dd296d49d75fa_Proxy.dll");
            string workingFolder = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            string templateFilePath = Path.Combine(workingFolder, "ProxyDllTemplate.tpl");
            bool needToGenerateLibraryNow = false;
            // A missing DLL always forces a build; an existing DLL is kept when the template file
            // is absent.
            if ((File.Exists(proxyDllFilePath) == false)) {
                needToGenerateLibraryNow = true;
            }
            else {
                if ((File.Exists(templateFilePath) == true)) {
                    // For example, a DLL written at 10:00 and a template saved at 10:05 gives
                    // 10:00 < 10:05, so the proxy is rebuilt.
                    System.DateTime dllFileModifiedTime = File.GetLastWriteTime(proxyDllFilePath);
                    System.DateTime templateFileModifiedTime = File.GetLastWriteTime(templateFilePath);
                    // If template updated, then also recompile
                    if ((dllFileModifiedTime < templateFileModifiedTime)) {
                        needToGenerateLibraryNow = true;
                    }
                }
            }
            if ((needToGenerateLibraryNow == true)) {
                string scriptFileContent = File.ReadAllText(templateFilePath);
                // The template's placeholder tokens are replaced by plain string substitution, so
                // the template must contain the exact token text.
                string content = scriptFileContent.Replace("%SubassemblyClassName_Proxy%", "ELectricalTrench");
                content = content.Replace("%XamlFileName_Proxy%", "f7bd8c7f34ec4e95887dd296d49d75fa");
                content = content.Replace("%Version_Proxy%", "13.5.131.0");
                string[] assemblyReferencedInPreBuildEvent = new string[3] {
                        "System.Windows.Forms.dll",
                        "Microsoft.CSharp.dll",
                        "System.dll"};
                // The stale DLL is removed first so the compiler writes a fresh file at the same
                // path.
                if ((File.Exists(proxyDllFilePath) == true)) {
                    File.Delete(proxyDllFilePath);
                }
                // Compile codes of subassembly's proxy
                CompileCodes(content, assemblyReferencedInPreBuildEvent, proxyDllFilePath);
            }
            // Initialize methods, all functions defined in ComputeCodes section will be exported as methods of the Proxy class: ELectricalTrench
            InitializeMethods(proxyDllFilePath);
        }
        
        /// <summary>
        /// Any exception during loading is caught here, so the static fields keep their null values
        /// and later calls to the public methods fail at Invoke.
        /// </summary>
        private static void InitializeMethods(string dllFile) {
            // Dynamically load the Proxy dll, and prepare all delegate objects that map to the functions of proxy class
            try {
                System.Reflection.Assembly proxyAssembly = System.Reflection.Assembly.LoadFrom(dllFile);
                // Passing true makes GetType throw when the type is absent, which lands in the
                // catch below.
                System.Type proxyType = proxyAssembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.ELectricalTrench", true);
                _DrawMethod = proxyType.GetMethod("Draw");
                // GetMethod returns null when no public method has this name, and that null is
                // stored as is.
                _GetLogicalNamesMethod = proxyType.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = proxyType.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = proxyType.GetMethod("GetOutputParameters");
                _subassemblyProxy = Activator.CreateInstance(proxyType);
            }
            catch (System.Exception ) {
            }
        }
        
        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath) {
            // The true argument asks the compiler to include debug information in the output.
            System.CodeDom.Compiler.CompilerParameters cp = new System.CodeDom.Compiler.CompilerParameters(assembliesReferenced, outputDLLPath, true);
            // Generate a class library.
            cp.GenerateExecutable = false;
            CSharpCodeProvider provider = new CSharpCodeProvider();
            try {
                System.CodeDom.Compiler.CompilerResults cr = provider.CompileAssemblyFromSource(cp, sourceCodes);
                // Each compiler error is appended on its own line so the thrown message lists them
                // all.
                if (cr.Errors.HasErrors) {
                    string errors = "";
                    foreach (System.CodeDom.Compiler.CompilerError error in cr.Errors) {
                        errors = (errors + System.Environment.NewLine + error.ToString());
                    }
                    throw new System.ApplicationException(("Failed to compile assembly from source!" 
                                    + errors));
                }
            }
            finally {
                // Runs whether compilation succeeded or threw, so the provider is disposed on both
                // paths.
                if ((provider != null)) {
                    provider.Dispose();
                }
            }
        }

        
        /// <summary>
        /// Invokes the cached method on the shared proxy with no arguments and discards any return
        /// value; the three methods below follow the same pattern.
        /// </summary>
        public void Draw() {
            // Call methods
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }
        
        public void GetLogicalNames() {
            // Call methods
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetOutputParameters() {
            // Call methods
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetInputParameters() {
            // Call methods
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }
    }
}
