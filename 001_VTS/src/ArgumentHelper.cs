using System.Linq;
using System.Text.RegularExpressions;

/// <summary>
/// Joins arguments into one command line, quoting each so the Windows argument parser reads it back unchanged.
/// </summary>
public static class ArgumentHelper
{
    public static string EscapeArguments(params string[] args)
    {
        return string.Join(" ", args.Select(EscapeArgument));
    }

    private static string EscapeArgument(string arg)
    {
        if (arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '\n', '\v', '"' }) < 0)
        {
            return arg;
        }
        string escaped = Regex.Replace(arg, @"(\\*)""", @"$1$1\""");
        escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
        return "\"" + escaped + "\"";
    }
}
