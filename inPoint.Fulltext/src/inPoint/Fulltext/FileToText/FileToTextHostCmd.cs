/*
 * Runs a console host that reads command-line switches into converter settings, starts hosting
 * through FileToTextHostWcf and prints the connection URIs it returns. It then waits until Ctrl+C
 * or an "exit" line before stopping the host. A static flag, set by the cancel-key handler and
 * polled by the wait loop, is the only shared state. Exit codes are 0 after a normal stop, 1 when
 * help was asked for, 2 when PrintHelpIfNeeded reports true, 3 for an ArgumentException and 4 for
 * any other startup exception.
 */
using inPoint.Fulltext.API;
using System;

namespace inPoint.Fulltext.FileToText
{
    public class FileToTextHostCmd
    {
        /// <summary>
        /// Printed last, after hosting has started and the stop instructions, so it appears on
        /// standard output only once startup succeeded.
        /// </summary>
        public const string SuccessMessage = "Server running OK";
        /// <summary>
        /// Compared with each input line ignoring case, so "EXIT" or "Exit" also stop the host.
        /// </summary>
        public const string ExitMessage = "exit";

        /// <summary>
        /// Written by Console_CancelKeyPress and read by the wait loop in Main.
        /// </summary>
        static bool cancel;

        public static int Main(string[] args)
        {
            // Registered before parsing, so a Ctrl+C during startup already sets the flag.
            Console.CancelKeyPress += new ConsoleCancelEventHandler(Console_CancelKeyPress);

            CmdArguments cmdArgs = new CmdArguments();
            // Checked before any settings are read, so a help request returns 1 without starting a
            // host.
            if (cmdArgs.HasArgument("/?") || cmdArgs.HasArgument("?"))
            {
                PrintHelp();
                return 1;
            }

            FileToTextHostWcf server = new FileToTextHostWcf();
            FileToTextHostWcf.ConverterSettings config = new FileToTextHostWcf.ConverterSettings();
            try
            {
                // Read arguments
                config.Name = cmdArgs.GetArgumentMustStr("/Name");
                // Read inside the try, so any exception from a missing or malformed value ends in
                // code 3 or 4 with help printed, before hosting starts.
                config.ConfigFile = cmdArgs.GetArgumentStr("/ConfigFile", "");
                config.ConverterName = cmdArgs.GetArgumentMustStr("/ConverterName");
                config.Extensions = cmdArgs.GetArgumentMustStr("/Extensions");
                // /Http and /Pipe are independent flags; both, one or neither may be set and are
                // passed on as they are.
                config.Http = cmdArgs.HasArgument("/Http");
                config.Pipe = cmdArgs.HasArgument("/Pipe");
                // Defaults to port 1000 when /Port is not given.
                config.Port = cmdArgs.GetArgumentInt("/Port", 1000);
                config.KeepTempFiles = cmdArgs.HasArgument("/KeepTempFiles");

                if (cmdArgs.PrintHelpIfNeeded(() => PrintHelp()))
                {
                    PrintHelp();
                    return 2;
                }

                // Start client and server
                string[] uris = server.ConfigureAndStartHosting(config);

                Console.WriteLine("Uri for connection:");
                foreach (string uri in uris)
                {
                    Console.WriteLine(uri);
                }
                Console.WriteLine("Supported Types: {0}", config.Extensions);
            }
            catch (ArgumentException exArg)
            {
                // An ArgumentException shows only its message, while other exceptions below print
                // the whole exception text.
                Console.WriteLine(exArg.Message);
                PrintHelp();
                return 3;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                PrintHelp();
                return 4;
            }

            Console.WriteLine("Press CTRL+C to stop!");
            Console.WriteLine("Type 'exit' to stop too!");
            Console.WriteLine(SuccessMessage);

            // work phase
            while (!cancel)
            {
                // ReadLine blocks, so the flag is rechecked only after a line arrives. At end of
                // input it returns null, which never equals "exit", so the loop keeps polling
                // every 250 ms until the flag is set.
                string msgLine = Console.ReadLine();
                if (string.Equals(ExitMessage, msgLine, StringComparison.InvariantCultureIgnoreCase))
                {
                    break;
                }
                System.Threading.Thread.Sleep(250);
            }

            // exit
            Console.WriteLine("exiting for types: " + config.Extensions);
            // Reached both after "exit" and after the flag is set, so hosting is stopped the same
            // way on either path.
            server.StopHosting();

            return 0;
        }

        static void PrintHelp()
        {
            Console.WriteLine();
            Console.WriteLine("Starts a converter configured by a config file");
            Console.WriteLine("  /pipe                         listen to requests using a named pipe.");
            Console.WriteLine("  /http                         listen to requests using a http.");
            Console.WriteLine("  /name <name>                  name for the http url and the named pipe.");
            Console.WriteLine("  /port <tcp-port>              port for the http binding.");
            Console.WriteLine("  /configFile <config-file>     use this config-file.");
            Console.WriteLine("  /converterName <name>         use this converter from the config.");
            Console.WriteLine("  /extensions <file-extensions> use this converter from the config.");
            Console.WriteLine();
        }

        /// <summary>
        /// Only prints and sets the flag; the loop in Main does the stopping.
        /// </summary>
        static void Console_CancelKeyPress(object sender, ConsoleCancelEventArgs e)
        {
            Console.WriteLine("Closing...");
            cancel = true;
        }
    }
}
