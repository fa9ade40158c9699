namespace Broadcast.AddIn.Entities
{
    /// <summary>
    /// Holds the custom properties attached to a data set.
    /// </summary>
    public class DataSetInfo : DynamicProperty
    {
    }
}
