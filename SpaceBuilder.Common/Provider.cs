namespace SpaceBuilder.Common
{
    /// <summary>
    /// A data provider as the configuration lists it, with its connection strings looked up.
    /// </summary>
    public class Provider
    {
        /// <summary>
        /// The class to create, as "Full.Type.Name, Assembly".
        /// </summary>
        public string Type { get; set; }

        public string DatabaseOwner { get; set; }

        public string ConnectionString { get; set; }

        /// <summary>
        /// The writable connection string when the configuration names no read-only one.
        /// </summary>
        public string ReadOnlyConnectionString { get; set; }
    }
}
