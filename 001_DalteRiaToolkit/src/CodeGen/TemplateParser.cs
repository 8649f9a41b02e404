/*
 * Binds one info object and one helper object to a template parser as global parameters named Info
 * and Helpers. The constructor registers each one as a delegate that takes the parser and the
 * previous value. When there is no previous value, the delegate returns the object given to the
 * constructor; otherwise it returns a clone of the previous value. The helper delegate also points
 * the helper's TemplateParser at the parser it receives. The Info and Helpers properties read the
 * stored values back from the base dictionary by those two names.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Reflection;

using DalteRia.Toolkit.CodeGen;

namespace DalteRia.Toolkit.CodeGen
{
    #region TemplateParser<T,U> - Realize base class for code generation by using template.
    public class TemplateParser<T, U> : TemplateParserBase
        where T : ICloneable
        where U : ITemplateHelper, ICloneable
    {
        public TemplateParser(T infoContainer, U helperContainer,
            string[] arrReferencedNamespaces,
            string[] arrReferencedAssemblies, bool bDebug)
            : base(arrReferencedNamespaces,
            arrReferencedAssemblies, bDebug)
        {
            if (infoContainer == null)
            {
                throw new ArgumentNullException("infoContainer");
            }
            if (helperContainer == null)
            {
                throw new ArgumentNullException("helperContainer");
            }

            // Adds the file location of the assembly that defines infoContainer's runtime type to
            // the base's referenced-assembly list.
            m_listReferencedAssembly.Add(
                infoContainer.GetType().Assembly.Location);

            AddGlobalParameters(new
            {
                Info = new Func<TemplateParser<T, U>, T, T>(
                delegate(TemplateParser<T,U> tempParser,
                    T infoContainerOld)
                {
                    if (infoContainerOld == null)
                    {
                        return infoContainer;
                    }
                    else
                    {
                        return (T)infoContainerOld.Clone();
                    }
                }),
                Helpers = new Func<TemplateParser<T, U>, U, U>(
                delegate(TemplateParser<T,U> tempParser,
                    U helperContainerOld)
                {
                    U helperNew = default(U);
                    if (helperContainerOld == null)
                    {
                        helperNew = helperContainer;
                    }
                    else
                    {
                        helperNew = (U)helperContainerOld.Clone();
                    }
                    // The binding runs on every call, so a cloned helper ends up pointing at the
                    // parser passed in, not the one its copy constructor copied from the old
                    // helper.
                    helperNew.TemplateParser = tempParser;

                    return helperNew;
                })
            }
                );
        }

        protected TemplateParser(TemplateParser<T, U> parser)
            : base(parser)
        {
        }

        public override object Clone()
        {
            // Goes through the protected copy constructor, which only forwards to the base copy
            // constructor and adds no state of its own.
            return new TemplateParser<T, U>(this);
        }

        public T Info {
            get {
                // The cast requires the value stored under the key Info to be a T.
                return (T)m_dictGlobalParameters["Info"].Value;
            }
        }

        public virtual U Helpers {
            get {
                return (U)m_dictGlobalParameters["Helpers"].Value;
            }
        }
    }
    #endregion
}
