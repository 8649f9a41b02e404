// Stand-in for Visual Studio's automation objects: gives the plain classes of Dte.cs the face of
// the envdte interfaces that the wizards and the runtime call.
using System;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace VisualStudio
{
    /// <summary>
    /// Gives a stand-in object the face of an EnvDTE interface: each call on the interface goes, by
    /// name, to the stand-in's public member of that name (get_X/set_X to its property X, or to a
    /// method X when the getter takes arguments, as FileNames(i)). A member the stand-in lacks
    /// throws MissingMemberException: only what the wizard and the runtime call is there. The
    /// face's GetType() is the interface, so late-bound callers (InvokeMember) reach it too.
    /// </summary>
    public class Automation : RealProxy
    {
        readonly object m_target;

        Automation(Type face, object target) : base(face) { m_target = target; }

        public static T Face<T>(object target) { return (T)Face(typeof(T), target); }

        static object Face(Type face, object target)
        {
            return target == null || face.IsInstanceOfType(target) ? target : new Automation(face, target).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            MethodInfo method = (MethodInfo)call.MethodBase;
            string strName = method.Name;
            BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod;
            if (method.IsSpecialName && strName.StartsWith("get_") && call.ArgCount == 0)
                flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty;
            else if (method.IsSpecialName && strName.StartsWith("set_"))
                flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty;
            if (method.IsSpecialName)
                strName = strName.Substring(4);
            try
            {
                object result = method.DeclaringType == typeof(object) ? method.Invoke(m_target, call.Args)
                    : m_target.GetType().InvokeMember(strName, flags, null, m_target, call.Args);
                if (method.ReturnType.IsInterface)
                    result = Face(method.ReturnType, result);
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException ex)
            {
                return new ReturnMessage(ex.InnerException, call);
            }
            catch (Exception ex)
            {
                return new ReturnMessage(ex, call);
            }
        }
    }
}
