/*
 * Handles exceptions thrown by command handlers. It prints a fixed red notice and the full
 * exception to the invocation's error stream, logs the exception with the parsed argument values,
 * then restores the console color and sets exit code 1.
 */
using Microsoft.Extensions.Logging;
using System;
using System.CommandLine;
using System.CommandLine.Invocation;
using System.CommandLine.IO;
using System.Linq;

namespace Evergine.Project.Cli
{
    internal class CustomExceptionHandler
    {
        private readonly ILogger<CustomExceptionHandler> logger;

        public CustomExceptionHandler(
            ILogger<CustomExceptionHandler> logger)
        {
            this.logger = logger;
        }

        public void Handle(Exception exception, InvocationContext context)
        {
            // Collects only argument tokens, so options and command names stay out of the log; for
            // example 'game.weproj profiles list' gives just 'game.weproj'.
            var invocations = context.ParseResult.Tokens.Where(x => x.Type == System.CommandLine.Parsing.TokenType.Argument).Select(arg => arg.Value);

            ConsoleColor previousColor = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Red;

            context.Console.Error.WriteLine("Error accessing project weproj file. Please check that the file is correct. You can find more information in the Evergine Launcher log file.");
            context.Console.Error.Write("Unhandled exception: ");
            context.Console.Error.WriteLine(exception.ToString());

            logger.LogError(exception, $"Exception accessing project weproj file. Arguments '{string.Join(", ", invocations)}'");

            Console.ForegroundColor = previousColor;
            // Main returns this code from Invoke, so the process exits with 1 after any handler
            // exception.
            context.ExitCode = 1;
        }
    }
}
