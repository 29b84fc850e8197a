using System.Resources;

namespace NORLEVEL.Properties
{
    /// <summary>
    /// The English strings of the user interface, in Resources.resx.
    /// </summary>
    internal static class Resources
    {
        internal static readonly ResourceManager ResourceManager = new ResourceManager("NORLEVEL.Properties.Resources", typeof(Resources).Assembly);
    }
}
