/*
 * Holds one mutable static integer, SDVERNUM, initialised to 800.
 */
namespace DalteRia
{
    internal class Version
    {
        public Version()
        {
        }

        public static int SDVERNUM = 800;
    }
}
