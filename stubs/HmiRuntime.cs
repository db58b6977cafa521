// Stand-in for the HMI runtime, a Windows COM server that is not rebuilt here. It keeps what it is
// given and, as the CLR does for a COM object, hands its OnUserClose event to the library's event provider.
namespace ssphmcl.Stubs
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    public sealed class HmiRuntime : FwRTAutomation, IConnectionPointContainer, IConnectionPoint, IDisposable
    {
        private readonly Dictionary<int, IHmiRTmEvents> sinks = new Dictionary<int, IHmiRTmEvents>();
        private int lastCookie;
        private IHmiRTmEvents_Event provider;

        public string FileName { get; private set; }
        public int StartOnline { get; private set; }
        public int Shown { get; private set; }
        public bool Stopped { get; private set; }

        public event IHmiRTmEvents_OnUserCloseEventHandler OnUserClose
        {
            add
            {
                this.Provider.OnUserClose += value;
            }
            remove
            {
                this.Provider.OnUserClose -= value;
            }
        }

        private IHmiRTmEvents_Event Provider
        {
            get
            {
                if (this.provider == null)
                {
                    Type type = typeof(IHmiRTmEvents_Event).GetCustomAttribute<ComEventInterfaceAttribute>().EventProvider;
                    this.provider = (IHmiRTmEvents_Event) Activator.CreateInstance(type, this);
                }
                return this.provider;
            }
        }

        public void Load(string bstrFileName, int bStartOnline)
        {
            this.FileName = bstrFileName;
            this.StartOnline = bStartOnline;
        }

        public void ShowWindow(int bShow)
        {
            this.Shown = bShow;
        }

        public void Quit()
        {
            this.Stopped = true;
        }

        // The user closes the runtime's window.
        public void CloseByUser()
        {
            foreach (IHmiRTmEvents sink in new List<IHmiRTmEvents>(this.sinks.Values))
            {
                sink.OnUserClose();
            }
        }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            if (riid != typeof(IHmiRTmEvents).GUID)
            {
                throw new COMException("No connection point for " + riid, unchecked((int) 0x80040200));
            }
            ppCP = this;
        }

        public void Advise(object pUnkSink, out int pdwCookie)
        {
            pdwCookie = ++this.lastCookie;
            // A sink that does not implement IHmiRTmEvents makes this cast throw
            // InvalidCastException. A COM connection point would instead return an error, which
            // .NET raises as a COMException.
            this.sinks.Add(pdwCookie, (IHmiRTmEvents) pUnkSink);
        }

        public void Unadvise(int dwCookie)
        {
            // An unknown cookie is silently ignored here, while a COM connection point reports an
            // error for it.
            this.sinks.Remove(dwCookie);
        }

        public void Dispose()
        {
            if (this.provider != null)
            {
                ((IDisposable) this.provider).Dispose();
            }
        }

        public void GetInstance(ref string pbstrClassName, ref string pbstrInstanceName, out object ppIDispatch)
        {
            throw new NotImplementedException();
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
        {
            throw new NotImplementedException();
        }

        public void EnumConnections(out IEnumConnections ppEnum)
        {
            throw new NotImplementedException();
        }

        public void GetConnectionInterface(out Guid pIID)
        {
            throw new NotImplementedException();
        }

        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
        {
            throw new NotImplementedException();
        }
    }
}
