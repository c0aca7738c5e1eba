namespace FourPillarsOfWisdom
{
    /// <summary>
    /// Names of the embedded resources.
    /// </summary>
    public class ResourceNames
    {
        /// <summary>
        /// The prefix of every embedded data file: the Resources folder of the program.
        /// </summary>
        public const string ResourceModuleName = "FourPillarsOfWisdom.Resources";
    }
}
