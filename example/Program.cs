/*
 * Runs the HMI runtime stub through the FwRTAutomation interface. A handler on OnUserClose calls
 * Quit, the project named by the single argument is loaded and its window shown, then a user close
 * is simulated and the results are printed.
 */
namespace ssphmcl.Example
{
    using System;
    using ssphmcl.Stubs;

    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Exactly one argument, the project file path, is required; otherwise the usage is
            // printed and exit code 1 is returned.
            if (args.Length != 1)
            {
                Console.WriteLine("usage: dotnet run --project example -- <project file>");
                return 1;
            }
            HmiRuntime runtime = new HmiRuntime();
            // On Windows the runtime itself: FwRTAutomation rt = new FwRTAutomation();
            FwRTAutomation rt = runtime;
            rt.OnUserClose += delegate
            {
                Console.WriteLine("The user closed the runtime; quitting it.");
                rt.Quit();
            };
            rt.Load(args[0], 1);
            rt.ShowWindow(1);
            Console.WriteLine("Runtime loaded {0} (online: {1}), window shown: {2}", runtime.FileName, runtime.StartOnline, runtime.Shown);
            // CloseByUser calls each advised sink in turn before returning, so the next line shows
            // whether the handler's Quit has already run.
            runtime.CloseByUser();
            Console.WriteLine("Runtime stopped: {0}", runtime.Stopped);
            return 0;
        }
    }
}
