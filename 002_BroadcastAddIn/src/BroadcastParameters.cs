namespace Broadcast.AddIn
{
    /// <summary>
    /// Separators and formats of the worksheet functions, and the ids, labels and images of the
    /// ribbon controls that the add-in refreshes.
    /// </summary>
    public static class BroadcastParameters
    {
        /// <summary>
        /// "MIN;MAX;EXECB" joins the fields of a BC call; SpcArraySubscriber splits them again.
        /// </summary>
        public const string FieldSplit = ";";
        /// <summary>
        /// "WINQ15#MIN;MAX" joins the symbol and the fields into the observable key.
        /// </summary>
        public const string TopicSplit = "#";
        /// <summary>
        /// BCSERVER folds the subitem into the item: "PETR4" and "ULT" give "PETR4.ULT".
        /// </summary>
        public const string ServerItemFormat = "{0}.{1}";

        #region Ribbon
        public const string RibbonBcLinkTag = "BcLinkConnection";
        public const string WizardSnapshotTag = "SnapshotDialog";
        public const string HourManagerTag = "HourDialog";
        public const string OnConnectionTag = "FunctionWizard";

        public const string BcLinkConnectLabel = "Conectar";
        public const string BcLinkDisconnectLabel = "Desconectar";

        /// <summary>
        /// Built-in Office image names (imageMso).
        /// </summary>
        public const string BcLinkConnectedImage = "AcceptInvitation";
        public const string BcLinkDisconnectedImage = "DeclineInvitation";
        public const string BcLinkConnectedImage2007 = "AcceptInvitation";
        public const string BcLinkDisconnectedImage2007 = "DeclineInvitation";
        #endregion
    }
}
