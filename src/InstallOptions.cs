namespace Wdkdi
{
    /// <summary>
    /// Action and DIFxAPI flags of the console installer.
    /// </summary>
    internal class InstallOptions
    {
        /// <summary>
        /// i = install (default), p = preinstall, d = uninstall.
        /// </summary>
        internal char mode = 'i';

        internal uint flags;
    }
}
