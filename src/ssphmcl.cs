/*
 * Declares managed bindings for a COM automation object and connects its OnUserClose
 * connection-point event to .NET delegates. Callers create FwRTAutomation, which the CoClass
 * attribute maps to FwRTAutomationClass, and call GetInstance, Load, ShowWindow and Quit by
 * dispatch ID. Subscribing to OnUserClose goes through IHmiRTmEvents_EventProvider. On the first
 * subscription it finds the IHmiRTmEvents connection point, then advises one
 * IHmiRTmEvents_SinkHelper per handler. Removing the last handler releases the connection point,
 * so the next add runs Init again.
 */
namespace ssphmcl
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Threading;

    [ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class IHmiRTmEvents_SinkHelper : IHmiRTmEvents
    {
        /// <summary>
        /// Handler invoked when the COM source fires OnUserClose; null until add_OnUserClose
        /// assigns it after Advise.
        /// </summary>
        public IHmiRTmEvents_OnUserCloseEventHandler m_OnUserCloseDelegate;
        /// <summary>
        /// Cookie returned by Advise, needed later to Unadvise exactly this sink.
        /// </summary>
        public int m_dwCookie;

        public void OnUserClose()
        {
            // Advise runs before the delegate is assigned, so a callback arriving in that gap
            // finds null and is ignored.
            if (this.m_OnUserCloseDelegate != null)
            {
                this.m_OnUserCloseDelegate();
            }
        }

        internal IHmiRTmEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_OnUserCloseDelegate = null;
        }
    }

    internal sealed partial class IHmiRTmEvents_EventProvider : IHmiRTmEvents_Event, IDisposable
    {
        private IConnectionPointContainer m_ConnectionPointContainer;
        private IConnectionPoint m_ConnectionPoint;
        private ArrayList m_aEventSinkHelpers;

        /// <summary>
        /// Each subscription gets its own sink and its own Advise, so two handlers mean two
        /// separate COM connections.
        /// </summary>
        public void add_OnUserClose(IHmiRTmEvents_OnUserCloseEventHandler value)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    // Init runs on the first add and again after the last remove cleared the
                    // connection point.
                    this.Init();
                }
                IHmiRTmEvents_SinkHelper helper = new IHmiRTmEvents_SinkHelper();
                // Advise writes the cookie straight into the helper's field through the out
                // argument.
                this.m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                helper.m_OnUserCloseDelegate = value;
                this.m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// The RCW must implement IConnectionPointContainer, otherwise this cast throws.
        /// </summary>
        public IHmiRTmEvents_EventProvider(object RCW)
        {
            this.m_ConnectionPointContainer = (IConnectionPointContainer) RCW;
        }

        public void Dispose()
        {
            this.Finalize();
            GC.SuppressFinalize(this);
        }

        private void Init()
        {
            Guid riid = typeof(IHmiRTmEvents).GUID;
            // Looks up the connection point by the event interface's GUID and starts a fresh,
            // empty sink list.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref riid, out this.m_ConnectionPoint);
            this.m_aEventSinkHelpers = new ArrayList();
        }

        public void remove_OnUserClose(IHmiRTmEvents_OnUserCloseEventHandler value)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    // The loop removes only the first helper whose delegate matches, so a handler
                    // added twice needs two removes. For example, with handlers A and B, removing
                    // B gives count 2, skips index 0 and removes index 1. Because count is 2, the
                    // connection point stays.
                    if (index < count)
                    {
                        do
                        {
                            IHmiRTmEvents_SinkHelper helper = (IHmiRTmEvents_SinkHelper) this.m_aEventSinkHelpers[index];
                            // Delegate Equals compares target and method, so an equivalent
                            // delegate instance also matches.
                            if ((helper.m_OnUserCloseDelegate != null) && helper.m_OnUserCloseDelegate.Equals(value))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                // count was read before RemoveAt, so a value of 1 means the list
                                // is now empty. The connection point is released and both fields
                                // are set to null.
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            index++;
                        }
                        while (index < count);
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
    }

    /// <summary>
    /// ComSourceInterfaces names IHmiRTmEvents as the outgoing event interface; the runtime
    /// implements the extern members by dispatching to the COM object.
    /// </summary>
    [ComSourceInterfaces("ssphmcl.IHmiRTmEvents\0\0"), Guid("094CBEC8-216A-4DCB-9CEC-19FA8C1675A1"), ClassInterface(ClassInterfaceType.None), ComImport, TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class FwRTAutomationClass : IHmiRTm, FwRTAutomation, IHmiRTmEvents_Event
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)]
        public virtual extern void GetInstance([In, Out, MarshalAs(UnmanagedType.BStr)] ref string pbstrClassName, [MarshalAs(UnmanagedType.BStr), In, Out] ref string pbstrInstanceName, [MarshalAs(UnmanagedType.IDispatch)] out object ppIDispatch);
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Load([MarshalAs(UnmanagedType.BStr), In] string bstrFileName, [In] int bStartOnline);
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Quit();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)]
        public virtual extern void ShowWindow([In] int bShow);
        /// <summary>
        /// Adding or removing handlers is routed by the runtime to IHmiRTmEvents_EventProvider, as
        /// named by ComEventInterface on IHmiRTmEvents_Event.
        /// </summary>
        public virtual extern event IHmiRTmEvents_OnUserCloseEventHandler OnUserClose;
    }

    /// <summary>
    /// Shares IHmiRTm's GUID, so casting to either interface queries the same COM interface.
    /// </summary>
    [Guid("7B86B851-6C10-11D3-AD0B-0060087E1287"), CoClass(typeof(FwRTAutomationClass)), ComImport]
    public interface FwRTAutomation : IHmiRTm, IHmiRTmEvents_Event
    {
    }

    [ComEventInterface(typeof(IHmiRTmEvents), typeof(IHmiRTmEvents_EventProvider))]
    public interface IHmiRTmEvents_Event
    {
        event IHmiRTmEvents_OnUserCloseEventHandler OnUserClose;
    }

    [Guid("05D06ADF-83FD-4D72-81D2-B22BDB53BCA0"), TypeLibType(TypeLibTypeFlags.FDispatchable), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), ComImport]
    public interface IHmiRTmEvents
    {
        /// <summary>
        /// PreserveSig keeps the callback's HRESULT as is instead of turning failures into
        /// exceptions.
        /// </summary>
        [DispId(1), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnUserClose();
    }

    [Guid("7B86B851-6C10-11D3-AD0B-0060087E1287"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual), ComImport]
    public interface IHmiRTm
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)]
        void GetInstance([In, Out, MarshalAs(UnmanagedType.BStr)] ref string pbstrClassName, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string pbstrInstanceName, [MarshalAs(UnmanagedType.IDispatch)] out object ppIDispatch);
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Quit();
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ShowWindow([In] int bShow);
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Load([MarshalAs(UnmanagedType.BStr), In] string bstrFileName, [In] int bStartOnline);
    }

    /// <summary>
    /// Hidden from COM; used only by managed subscribers of OnUserClose.
    /// </summary>
    [ComVisible(false)]
    public delegate void IHmiRTmEvents_OnUserCloseEventHandler();
}
