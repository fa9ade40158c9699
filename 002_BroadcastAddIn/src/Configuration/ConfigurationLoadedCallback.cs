namespace Broadcast.AddIn.Configuration
{
    /// <summary>
    /// Raised once a configuration section has applied its values.
    /// </summary>
    public delegate void ConfigurationLoadedCallback();
}
