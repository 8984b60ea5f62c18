/*
 * With wraps the name-to-value dictionary in a RealProxy for T and hands out its transparent
 * proxy. Every member call on that proxy reaches Invoke as a message and is answered from the
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace CalneVio.Tests.Shell
{
    /// <summary>
    /// An object of interface T answering only the property reads the test names; any other call fails the test.
    /// </summary>
    internal sealed class InterfaceDouble<T> : RealProxy
    {
        private readonly Dictionary<string, object> _properties;

        private InterfaceDouble(Dictionary<string, object> properties)
            : base(typeof(T))
        {
            _properties = properties;
        }

        public static T With(Dictionary<string, object> properties)
        {
            return (T)new InterfaceDouble<T>(properties).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage message)
        {
            var call = (IMethodCallMessage)message;
            // A property read arrives as a call to "get_PIN" and is looked up as "PIN"; any other
            // method is looked up by its own name, so a key equal to a method name makes that
            // method return the value.
            string name = call.MethodName.StartsWith("get_") ? call.MethodName.Substring(4) : call.MethodName;
            object value;
            if (!_properties.TryGetValue(name, out value))
            {
                throw new NotSupportedException(typeof(T).Name + "." + call.MethodName + " is not part of this test");
            }
            // The stored value is returned as it is, with no out arguments, and null is a valid
            // answer (as for CurrentDevice in ShellTests).
            return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
        }
    }
}
