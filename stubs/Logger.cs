/*
 * Stand-in for the logger library (Sellerix.Logger): errors go to standard error.
 */
namespace Sellerix.Logger;

public static class Log
{
    public static void Error(Exception exception) => Console.Error.WriteLine(exception);
}
