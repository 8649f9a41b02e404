/*
 * Static cache of one project directory and its resource file path, kept for
 * DTEHelper.GetResXFileName.
 */
using System;

class SDProjectInfo
{
    public static String m_strProjFullName = null;
    public static String m_strProjResources = null;
}
