namespace Broadcast.AddIn.Configuration
{
    /// <summary>
    /// Group data of a snapshot or hour entry: the kind of group, the name as configured and the
    /// matching key derived from it.
    /// </summary>
    public class Contributor
    {
        public GroupType Type { get; set; }

        public string Name { get; set; }

        public string Key { get; set; }
    }
}
