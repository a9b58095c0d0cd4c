// STAND-IN for the IDE's own editor implementation assembly (Microsoft.VisualStudio.Editor.Implementation),
// an internal part of the IDE that can't be had. It holds FindUI and the find data source that
// SearchMonitor advises: it keeps property values, lets sinks advise and unadvise with a cookie, and
// tells each advised sink when a value changes. The host's part, a value such as the search status
// changing, is the public SetValue call.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace Microsoft.VisualStudio.Editor.Implementation.Find
{
    public class FindUI
    {
    }

    /// <summary>
    /// Answers as any interface it is cast to, so callers cast it to their own declaration of the
    /// shell's UI data source interfaces, and dispatches their calls by method name.
    /// </summary>
    public abstract class InterfaceProxy : RealProxy, IRemotingTypeInfo
    {
        protected InterfaceProxy() : base(typeof(MarshalByRefObject))
        {
        }

        public string TypeName { get; set; }

        public bool CanCastTo(Type fromType, object o)
        {
            return fromType.IsInterface;
        }

        /// <summary>
        /// Handles one call; out parameters are written into args. Returns the HRESULT.
        /// </summary>
        protected abstract int Call(string methodName, object[] args);

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            object[] args = call.Args;
            int hr = Call(call.MethodName, args);
            object ret = ((MethodInfo)call.MethodBase).ReturnType == typeof(void) ? null : (object)hr;
            return new ReturnMessage(ret, args, args.Length, call.LogicalCallContext, call);
        }
    }

    public class FindManagerDataSource : InterfaceProxy
    {
        const int S_OK = 0;
        const int E_INVALIDARG = unchecked((int)0x80070057);

        static readonly FindManagerDataSource current = new FindManagerDataSource();

        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly Dictionary<uint, object> sinks = new Dictionary<uint, object>();
        uint lastCookie;

        /// <summary>
        /// The data source the IDE's find UI uses, as the object its callers cast.
        /// </summary>
        public static object GetDataSource()
        {
            return current.GetTransparentProxy();
        }

        public static FindManagerDataSource Current
        {
            get { return current; }
        }

        /// <summary>
        /// Stores the value and calls OnPropertyChanged(dataSource, prop, old, new) on every advised
        /// sink, old and new wrapped as UI objects.
        /// </summary>
        public void SetValue(string prop, object value)
        {
            object oldValue;
            values.TryGetValue(prop, out oldValue);
            values[prop] = value;
            foreach (object sink in new List<object>(sinks.Values))
            {
                MethodInfo onPropertyChanged = FindInterfaceMethod(sink, "OnPropertyChanged");
                onPropertyChanged.Invoke(sink, new object[] {
                    GetDataSource(), prop, new UIObject(oldValue).GetTransparentProxy(), new UIObject(value).GetTransparentProxy() });
            }
        }

        protected override int Call(string methodName, object[] args)
        {
            switch (methodName)
            {
                case "AdvisePropertyChangeEvents":
                    sinks.Add(++lastCookie, args[0]);
                    args[1] = lastCookie;
                    return S_OK;
                case "UnadvisePropertyChangeEvents":
                    return sinks.Remove((uint)args[0]) ? S_OK : E_INVALIDARG;
                default:
                    return S_OK;
            }
        }

        static MethodInfo FindInterfaceMethod(object o, string name)
        {
            foreach (Type i in o.GetType().GetInterfaces())
            {
                MethodInfo m = i.GetMethod(name);
                if (m != null)
                    return m;
            }
            throw new MissingMethodException(o.GetType().FullName, name);
        }

        /// <summary>
        /// A property value as the shell hands it to sinks: get_Data gives the value.
        /// </summary>
        class UIObject : InterfaceProxy
        {
            readonly object data;

            public UIObject(object data_)
            {
                data = data_;
            }

            protected override int Call(string methodName, object[] args)
            {
                if (methodName == "get_Data")
                    args[0] = data;
                return S_OK;
            }
        }
    }
}
