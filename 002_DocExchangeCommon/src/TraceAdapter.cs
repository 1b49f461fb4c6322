namespace DocExchange.Common
{
    public class TraceAdapter
    {
        public static void Debug(string category, string msg, params string[] args)
        {
        }
    }
}
