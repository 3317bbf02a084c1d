// Stand-in for the teach pendant's framework (not here): its exception type and error reporting,
// which writes to the console.
namespace DRAVEVIO.Robotics
{
    using System;

    public class GeneralException : Exception
    {
        public GeneralException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public static class ExceptionHelp
    {
        public static void ReThrowException(object source, string method, GeneralException exception)
        {
            throw exception;
        }

        public static void GenerateException(object source, string method, Exception exception)
        {
            throw new GeneralException(Where(source, method) + exception.Message, exception);
        }

        public static void HandleException(object source, string method, Exception exception)
        {
            Console.WriteLine("Error: " + Where(source, method) + exception.Message);
        }

        private static string Where(object source, string method)
        {
            return source.GetType().Name + "." + method + ": ";
        }
    }
}
