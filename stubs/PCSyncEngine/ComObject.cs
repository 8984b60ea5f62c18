// Stand-in for the COM plumbing of the native PC sync engine: an engine object is a plain class, and
// this proxy hands it out through the interop interfaces (QueryInterface) the Sync API casts to.
// A member the object does not have fails like E_NOTIMPL.
namespace PCSyncEngine
{
    using System;
    using System.Reflection;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Messaging;
    using System.Runtime.Remoting.Proxies;

    internal sealed class ComObject : RealProxy, IRemotingTypeInfo
    {
        private readonly object _target;

        private ComObject(object target) : base(typeof(IDisposable))
        {
            _target = target;
        }

        /// <summary>Returns the engine object as a COM object: castable to any interface.</summary>
        internal static object Wrap(object target)
        {
            return target == null ? null : new ComObject(target).GetTransparentProxy();
        }

        public string TypeName { get; set; }

        public bool CanCastTo(Type fromType, object o)
        {
            return fromType.IsInterface;
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            object[] args = call.Args;
            MethodInfo method = null;
            foreach (MethodInfo m in _target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                if (m.Name == call.MethodName && m.GetParameters().Length == args.Length)
                {
                    method = m;
                    break;
                }
            }
            if (method == null)
            {
                return new ReturnMessage(new NotImplementedException(_target.GetType().Name + "." + call.MethodName), call);
            }
            try
            {
                object result = method.Invoke(_target, args);
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException e)
            {
                return new ReturnMessage(e.InnerException, call);
            }
        }
    }
}
