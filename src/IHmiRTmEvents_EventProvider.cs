/*
 * Tears down the event provider for the runtime's OnUserClose event. The explicit interface event
 * forwards each subscription to the class's add_OnUserClose and remove_OnUserClose. Finalize
 * unadvises every sink helper's cookie and releases the connection point while holding a lock on
 * this instance.
 */
namespace ssphmcl
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;

    internal sealed partial class IHmiRTmEvents_EventProvider
    {
        event IHmiRTmEvents_OnUserCloseEventHandler IHmiRTmEvents_Event.OnUserClose
        {
            add
            {
                this.add_OnUserClose(value);
            }
            remove
            {
                this.remove_OnUserClose(value);
            }
        }

        private void Finalize()
        {
            Monitor.Enter(this);
            // Any exception from Unadvise or ReleaseComObject is swallowed. The helpers after a
            // failing one are then skipped and the connection point is not released, but the lock
            // is still freed in the finally block.
            try
            {
                if (this.m_ConnectionPoint != null)
                {
                    // The count is read once before the loop. Each helper's cookie is then handed
                    // back to the connection point.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (index < count)
                    {
                        do
                        {
                            IHmiRTmEvents_SinkHelper helper = (IHmiRTmEvents_SinkHelper) this.m_aEventSinkHelpers[index];
                            this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            index++;
                        }
                        while (index < count);
                    }
                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
    }
}
