namespace SystemEx
{
    /// <summary>
    /// Supplies the root registry path for machine software settings.
    /// </summary>
    internal interface IRegistryPathProvider
    {
        /// <summary>
        /// Gets the Registry path to the root of the machine's
        /// software settings key
        /// </summary>
        string RegistryPath {get;}
    }
}
