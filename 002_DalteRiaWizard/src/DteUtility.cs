/*
 * Searches a Visual Studio project's item tree for an item by name. The public overload starts at
 * the project's top-level items, and the private overload walks them recursively, depth first.
 */
namespace DalteRia.Wizard
{
    class DteUtility
    {
        static EnvDTE.ProjectItem FindProjectItem(EnvDTE.ProjectItems projItemsProxy, string strItemName, bool bIgnoreCase)
        {
            EnvDTE.ProjectItem itemRet = null;

            foreach (EnvDTE.ProjectItem itemProxy in projItemsProxy)
            {
                // string.Compare with the bIgnoreCase flag decides the match. A match stops the
                // search at once, so the first item in tree order wins.
                if (string.Compare(itemProxy.Name, strItemName, bIgnoreCase) == 0)
                {
                    itemRet = itemProxy;
                    break;
                }

                EnvDTE.ProjectItems projItemsProxyInner = itemProxy.ProjectItems;
                if (projItemsProxyInner != null)
                {
                    // Nested items are searched before the item's later siblings, and the result
                    // is null when nothing matches at any depth.
                    itemRet = FindProjectItem(projItemsProxyInner, strItemName, bIgnoreCase);
                    if (itemRet != null)
                    {
                        break;
                    }
                }
            }

            return itemRet;
        }

        public static EnvDTE.ProjectItem FindProjectItem(EnvDTE.Project projProxy, string strItemName, bool bIgnoreCase)
        {
            return FindProjectItem(projProxy.ProjectItems, strItemName, bIgnoreCase);
        }

    }   // DteUtility
}
