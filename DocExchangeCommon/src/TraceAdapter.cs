/*
 * Formats a message and writes it to Trace listeners under a category.
 */
namespace DocExchange.Common
{
    public class TraceAdapter
    {
        public static void Debug(string category, string msg, params string[] args)
        {
            System.Diagnostics.Trace.WriteLine(string.Format(msg, args), category);
        }
    }
}
