// Stand-in for the CmdLine command-line parser library, which no registry serves.
// Only what 004 Option and 006 JobSchedulerOption use: the two attributes, the command environment and Parse<T>.
// Reads /Name:value, /Name=value and a bare /Name for a bool; names are case-insensitive; an unknown switch is an error.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace CmdLine
{
    /// <summary>
    /// Marks a class whose properties are read from the command line
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CommandLineArgumentsAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a property read from the switch /Command
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CommandLineParameterAttribute : Attribute
    {
        public string Command { get; set; }

        public object Default { get; set; }
    }

    /// <summary>
    /// Where the arguments come from; the first one is the program and is skipped
    /// </summary>
    public interface ICommandEnvironment
    {
        string[] GetCommandLineArgs();
    }

    public class CommandLineException : Exception
    {
        public CommandLineException(string message) : base(message)
        {
        }
    }

    public static class CommandLine
    {
        private class ProcessEnvironment : ICommandEnvironment
        {
            public string[] GetCommandLineArgs()
            {
                return Environment.GetCommandLineArgs();
            }
        }

        public static ICommandEnvironment CommandEnvironment { get; set; } = new ProcessEnvironment();

        public static T Parse<T>() where T : new()
        {
            var result = new T();
            var properties = new Dictionary<string, PropertyInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (var property in typeof(T).GetProperties())
            {
                var parameter = (CommandLineParameterAttribute)Attribute.GetCustomAttribute(property, typeof(CommandLineParameterAttribute));
                if (parameter != null)
                {
                    properties[parameter.Command ?? property.Name] = property;
                    if (parameter.Default != null)
                    {
                        property.SetValue(result, ChangeType(parameter.Default, property.PropertyType));
                    }
                }
            }

            var args = CommandEnvironment.GetCommandLineArgs();
            for (int i = 1; i < args.Length; i++)
            {
                string arg = args[i];
                int separator = arg.IndexOfAny(new[] { ':', '=' });
                string name = separator < 0 ? arg : arg.Substring(0, separator);
                PropertyInfo property;
                if (!name.StartsWith("/") || !properties.TryGetValue(name.Substring(1), out property))
                {
                    throw new CommandLineException("Unknown switch: " + arg);
                }
                if (separator < 0)
                {
                    if (property.PropertyType != typeof(bool))
                    {
                        throw new CommandLineException("No value given: " + arg);
                    }
                    property.SetValue(result, true);
                }
                else
                {
                    try
                    {
                        property.SetValue(result, ChangeType(arg.Substring(separator + 1), property.PropertyType));
                    }
                    catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                    {
                        throw new CommandLineException("Bad value: " + arg);
                    }
                }
            }
            return result;
        }

        private static object ChangeType(object value, Type type)
        {
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
