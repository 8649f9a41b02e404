/*
 * Holds the DalteRia.Application given to its constructor, and nothing else.
 */
using DalteRia.Internal;

class SDResDispCallback
{
    DalteRia.Application m_app;

    public SDResDispCallback(DalteRia.Application app)
    {
        m_app = app;
    }
}
