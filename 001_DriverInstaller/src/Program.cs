/*
 * Parses the command line and sets the process exit code from the driver installer's result.
 */
using System;
using System.Runtime.ExceptionServices;

namespace DriverInstaller
{
    class Program
    {
        [HandleProcessCorruptedStateExceptions]
        static void Main(string[] args)
        {
            try
            {
                // An empty argument list throws here and ends as exit code -1; other argument
                // counts do nothing and leave the exit code at 0.
                if ("preinstall".Equals(args[0], StringComparison.OrdinalIgnoreCase))
                {
                    DriverInstaller.PreInstallDriver(args);
                }
                else if (args.Length == 2)
                {
                    Environment.ExitCode = DriverInstaller.InstallDriver(args[0], args[1]);
                }
            }
            catch (AccessViolationException)
            {
                Environment.ExitCode = -1;
            }
            catch (Exception)
            {
                Environment.ExitCode = -1;
            }
        }
    }
}
