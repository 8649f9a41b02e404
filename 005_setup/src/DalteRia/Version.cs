using System;

namespace DalteRia
{
    /// <summary>
    /// SD builder version
    /// </summary>
    class Version
    {    
        /// <summary>
        /// Build number read by the setup; not a const.
        /// </summary>
        public static int SDVERNUM = 800;        
    }
}
