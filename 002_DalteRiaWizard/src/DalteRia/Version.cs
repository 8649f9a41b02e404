/*
 * Holds one static integer, SDVERNUM, set to 800, plus an empty constructor.
 */
using System;

namespace DalteRia
{
	class Version
	{
		public static int SDVERNUM = 800;
		public Version()
		{
		}
	}
}
