namespace CALRIRIX.Business.Rest.Session
{
    /// <summary>
    /// A server environment the REST session can log on to: its name, its base address and
    /// whether it is offered.
    /// </summary>
    public class Environment
    {
        public Environment(string name, string url, bool enabled)
        {
            Name = name;
            Url = url;
            Enabled = enabled;
        }

        public string Name { get; }

        public string Url { get; }

        public bool Enabled { get; }
    }
}
