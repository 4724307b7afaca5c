/*
 * Entry point that hands the arguments to the shared TbtRunCommand instance and returns its result
 * as the exit code.
 */
using ThunderboltUpdater;

namespace ThunderboltUpdaterCmd
{
    class Program
    {
        static int Main(string[] args)
        {
            if (TbtRunCommand.Instance.GetCommand(args))
            {
                return TbtRunCommand.Instance.RunCommand();
            }

            // Exit code 1 means GetCommand returned false and nothing was run.
            return 1;
        }
    }
}
