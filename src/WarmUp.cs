using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace WELROFEN.SpreadDXNet
{
    /// <summary>
    /// The warm-up COM callers drive through IWarmUp: loads the assemblies SpreadDXNet references
    /// and JIT-compiles the library's own methods ahead of first use, on a background thread.
    /// </summary>
    [Guid("cbd12179-74ff-408e-b7c0-417506867ee7")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class WarmUp : IWarmUp
    {
        private volatile bool gReady;
        private int gMilliseconds;
        private string gError = "";

        /// <summary>
        /// Returns at once; IsReady turns true when the warm-up has finished.
        /// </summary>
        public void Start()
        {
            new Thread(Run) { IsBackground = true }.Start();
        }

        public bool IsReady()
        {
            return gReady;
        }

        public int Milliseconds()
        {
            return gMilliseconds;
        }

        public string Error()
        {
            return gError;
        }

        private void Run()
        {
            Stopwatch watch = Stopwatch.StartNew();
            try
            {
                Assembly library = typeof(WarmUp).Assembly;
                foreach (AssemblyName reference in library.GetReferencedAssemblies())
                {
                    Assembly.Load(reference);
                }
                const BindingFlags declared = BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
                foreach (Type type in library.GetTypes())
                {
                    foreach (MethodInfo method in type.GetMethods(declared))
                    {
                        // Abstract, interface and DllImport methods have no body to compile.
                        if (method.GetMethodBody() != null)
                        {
                            RuntimeHelpers.PrepareMethod(method.MethodHandle);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                gError = e.Message;
            }
            gMilliseconds = (int)watch.ElapsedMilliseconds;
            gReady = true;
        }
    }
}
