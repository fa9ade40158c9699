namespace Broadcast.AddIn.Various
{
    public static class Strings
    {
        /// <summary>
        /// {0} is the subscription key and {1} the error shown in its cell.
        /// </summary>
        public const string Subscription_conn_callback_connec = "Subscription {0}: quote client not connected, showing {1}.";
    }
}
