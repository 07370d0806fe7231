using System;
using System.Reflection;
using System.Reflection.Emit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: Xunit.TestFramework("DesktopAppWPF.Tests.WpfApplicationStandIn", "DesktopAppWPF.Tests")]

namespace DesktopAppWPF.Tests
{
    /// <summary>
    /// Test-only. Mono has no WPF, and Constant's static constructor reads
    /// System.Windows.Application.ResourceAssembly.Location, so every path that touches Constant
    /// (the TcpSendThread receive loop among them) fails to load. Before any test runs, this hands
    /// Mono a one-type PresentationFramework whose ResourceAssembly reports a Windows-style path.
    /// </summary>
    public class WpfApplicationStandIn : XunitTestFramework
    {
        private class ProgramAssembly : Assembly
        {
            public override string Location { get { return "C:\\PhoneSuite\\DesktopAppWPF.exe"; } }
        }

        private static readonly Assembly mProgram = new ProgramAssembly();
        private static Assembly mFramework;

        public WpfApplicationStandIn(IMessageSink messageSink) : base(messageSink)
        {
            if (mFramework != null)
            {
                return;
            }
            AssemblyBuilder ab = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("PresentationFramework"), AssemblyBuilderAccess.Run);
            TypeBuilder tb = ab.DefineDynamicModule("PresentationFramework").DefineType("System.Windows.Application", TypeAttributes.Public | TypeAttributes.Class);
            MethodBuilder get = tb.DefineMethod("get_ResourceAssembly", MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.SpecialName, typeof(Assembly), Type.EmptyTypes);
            ILGenerator il = get.GetILGenerator();
            il.Emit(OpCodes.Call, typeof(WpfApplicationStandIn).GetMethod("ResourceAssembly"));
            il.Emit(OpCodes.Ret);
            tb.DefineProperty("ResourceAssembly", PropertyAttributes.None, typeof(Assembly), Type.EmptyTypes).SetGetMethod(get);
            tb.CreateType();
            mFramework = ab;
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) => e.Name.StartsWith("PresentationFramework,") ? mFramework : null;
        }

        public static Assembly ResourceAssembly()
        {
            return mProgram;
        }
    }
}
