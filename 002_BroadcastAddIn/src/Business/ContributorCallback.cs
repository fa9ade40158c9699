namespace Broadcast.AddIn.Business
{
    /// <summary>
    /// Receives the single status text reported for a contribution batch.
    /// </summary>
    public delegate void ContributorCallback(string message);
}
