/*
 * Extension methods that let commands print results: objects become one line of JSON with enums
 * written by their names, strings print as they are, and warnings print in yellow.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.CommandLine;

namespace Evergine.Project.Cli
{
    internal static class CommandExtensions
    {
        public static void WriteToOutput<T>(this Command command, T data)
        {
            string output = JsonConvert.SerializeObject(data, new StringEnumConverter());
            Console.WriteLine(output);
        }

        public static void WriteToOutput(this Command command, string text)
        {
            Console.WriteLine(text);
        }

        public static void WriteWarning(this Command command, string text)
        {
            ConsoleColor prev = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine(text);
            // Restores the caller's color so that later output is not left yellow.
            Console.ForegroundColor = prev;
        }
    }
}
