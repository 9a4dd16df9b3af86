// The stand-in phone's start (no Android counterpart): boots the app's launcher activity, then
// reads one command a line from standard input until `quit` or the end of input (see README).
using System;
using StandIn;

static class Program
{
    static int Main()
    {
        Phone.Boot(typeof(WebShell.Activities.SplashActivity).Assembly);
        try
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    Console.Write(Commands.Execute(line));
                }
                catch (CrashException e)
                {
                    Console.WriteLine(e.Message);
                    return 1;
                }
                if (line.Trim() == "quit" || Phone.Ended) break;
            }
            return 0;
        }
        finally
        {
            BrowserPage.Shutdown();
        }
    }
}
