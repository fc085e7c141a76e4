/*
 * Connects managed event handlers to a COM object's outgoing events through the connection-point
 * protocol. The container is held from construction, and the first subscription to any event looks
 * up the connection point and starts an empty sink list. Each subscription creates its own sink
 * helper, advises it for a cookie and records the one handler it forwards. Each removal unadvises
 * the first matching sink, and removing the last sink of any kind releases the connection point,
 * so a later subscription looks it up again. Dispose unadvises whatever remains, and all these
 * changes run under a lock on the provider instance.
 */
namespace VSSPELL6Lib
{
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    internal sealed partial class _IVSSpellEvents_EventProvider : _IVSSpellEvents_Event, IDisposable
    {
        /// <summary>
        /// Looks up the connection point for the outgoing interface whose id is built from the byte
        /// array, and starts a new empty sink list. Only the add_ methods call it, inside their
        /// lock and only while no connection point is held, so the two fields are filled together.
        /// </summary>
        void Init()
        {
            IConnectionPoint tempConnectionPoint = null;
            Guid tmpguid = new System.Guid(new byte[] { 0x2f, 0x91, 0x76, 0x8, 0xbd, 0x33, 0xd3, 0x11, 0xbd, 0x95, 0xb4, 0x4c, 0xfe, 0x3a, 0x3c, 0x4b });

            // FindConnectionPoint takes the id by ref. If it throws, neither field is changed and
            // the add_ that called Init fails before any sink is advised.
            m_ConnectionPointContainer.FindConnectionPoint(ref tmpguid, out tempConnectionPoint);
            m_ConnectionPoint = (IConnectionPoint)tempConnectionPoint;
            m_aEventSinkHelpers = new System.Collections.ArrayList();

        }
                
        /// <summary>
        /// Each call gets its own sink and its own advise cookie, even for a handler already added,
        /// so adding one handler twice makes two advised sinks.
        /// </summary>
        public void add_BadWord(_IVSSpellEvents_BadWordEventHandler handler)
        {
            // Locks the provider itself, the same lock that every add_, remove_ and Finalize
            // takes, so the list and the connection point change as one step.
            lock (this)
            {
                // Lazy setup: the first subscription, or the first after the last removal or after
                // Dispose, looks up the connection point.
                if (m_ConnectionPoint == null) { Init(); }

                _IVSSpellEvents_SinkHelper tempSinkHelper = new _IVSSpellEvents_SinkHelper();
                int tempCookie = 0;

                // Advise registers the sink before its delegate is set, so an event arriving in
                // that gap finds the field null and the sink skips it. If Advise throws, nothing
                // is added to the list.
                m_ConnectionPoint.Advise(tempSinkHelper, out tempCookie);
                
                // The cookie is kept with the sink because Unadvise needs it to end this one
                // connection.
                tempSinkHelper.m_dwCookie = tempCookie;
                tempSinkHelper.m_BadWordDelegate = handler;
                m_aEventSinkHelpers.Add(tempSinkHelper);
            }
        }

        /// <summary>
        /// Unadvises and drops the first sink whose BadWord delegate equals the handler. A handler
        /// that was never added, or a null list, leaves everything as it is.
        /// </summary>
        public void remove_BadWord(_IVSSpellEvents_BadWordEventHandler handler)
        {
            lock (this)
            {
                // A null list means nothing is subscribed: Init has not run, the last sink was
                // removed, or Dispose ran.
                if (m_aEventSinkHelpers == null) return;

                // This counts sinks of every event, not only BadWord sinks, and it is taken before
                // removal.
                int mycount = m_aEventSinkHelpers.Count;
                
                for (int i = 0; i < mycount; i++)
                {
                    _IVSSpellEvents_SinkHelper tempSinkHelper = (_IVSSpellEvents_SinkHelper) m_aEventSinkHelpers[i];

                    // Delegate equality compares target and method, so a new delegate wrapping the
                    // same method on the same object matches the stored one. Sinks for other
                    // events have a null BadWord field and are passed over.
                    if ((tempSinkHelper.m_BadWordDelegate != null) && 
                        (tempSinkHelper.m_BadWordDelegate.Equals(handler)))
                    {
                        // The sink is removed from the list before Unadvise, so if Unadvise
                        // throws, the sink is already gone from the list.
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);

                        // mycount is the count before RemoveAt, so a value of 1 means the list is
                        // now empty. Example: with one BadWord and one Changed sink, removing
                        // BadWord sees 2 and keeps the connection point. Removing Changed then
                        // sees 1 and releases it, and the next add_ calls Init again.
                        if (mycount <= 1)
                        {
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        // Only the first match is removed, so the loop never reads past the
                        // shortened list, and a handler added twice needs two removals.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as add_BadWord, with the handler stored in the sink's Changed field so that
        /// only Changed events reach it.
        /// </summary>
        public void add_Changed(_IVSSpellEvents_ChangedEventHandler handler)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null) { Init(); }

                _IVSSpellEvents_SinkHelper tempSinkHelper = new _IVSSpellEvents_SinkHelper();
                int tempCookie = 0;

                m_ConnectionPoint.Advise(tempSinkHelper, out tempCookie);
                
                tempSinkHelper.m_dwCookie = tempCookie;
                tempSinkHelper.m_ChangedDelegate = handler;
                m_aEventSinkHelpers.Add(tempSinkHelper);
            }
        }

        /// <summary>
        /// Same as remove_BadWord but matches on the Changed field, and the teardown check still
        /// counts sinks of every event.
        /// </summary>
        public void remove_Changed(_IVSSpellEvents_ChangedEventHandler handler)
        {
            lock (this)
            {
                if (m_aEventSinkHelpers == null) return;

                int mycount = m_aEventSinkHelpers.Count;
                
                for (int i = 0; i < mycount; i++)
                {
                    _IVSSpellEvents_SinkHelper tempSinkHelper = (_IVSSpellEvents_SinkHelper) m_aEventSinkHelpers[i];

                    if ((tempSinkHelper.m_ChangedDelegate != null) && 
                        (tempSinkHelper.m_ChangedDelegate.Equals(handler)))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);

                        if (mycount <= 1)
                        {
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as add_BadWord. The Complete handler receives a short by ref, so its changes
        /// go back through the sink's ref parameter.
        /// </summary>
        public void add_Complete(_IVSSpellEvents_CompleteEventHandler handler)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null) { Init(); }

                _IVSSpellEvents_SinkHelper tempSinkHelper = new _IVSSpellEvents_SinkHelper();
                int tempCookie = 0;

                m_ConnectionPoint.Advise(tempSinkHelper, out tempCookie);
                
                tempSinkHelper.m_dwCookie = tempCookie;
                tempSinkHelper.m_CompleteDelegate = handler;
                m_aEventSinkHelpers.Add(tempSinkHelper);
            }
        }

        /// <summary>
        /// Same as remove_BadWord, matching on the Complete field.
        /// </summary>
        public void remove_Complete(_IVSSpellEvents_CompleteEventHandler handler)
        {
            lock (this)
            {
                if (m_aEventSinkHelpers == null) return;

                int mycount = m_aEventSinkHelpers.Count;
                
                for (int i = 0; i < mycount; i++)
                {
                    _IVSSpellEvents_SinkHelper tempSinkHelper = (_IVSSpellEvents_SinkHelper) m_aEventSinkHelpers[i];

                    if ((tempSinkHelper.m_CompleteDelegate != null) && 
                        (tempSinkHelper.m_CompleteDelegate.Equals(handler)))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);

                        if (mycount <= 1)
                        {
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Each OptionBtnClick subscription advises a separate sink, so several handlers mean
        /// several connections on the one connection point.
        /// </summary>
        public void add_OptionBtnClick(_IVSSpellEvents_OptionBtnClickEventHandler handler)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null) { Init(); }

                _IVSSpellEvents_SinkHelper tempSinkHelper = new _IVSSpellEvents_SinkHelper();
                int tempCookie = 0;

                m_ConnectionPoint.Advise(tempSinkHelper, out tempCookie);
                
                tempSinkHelper.m_dwCookie = tempCookie;
                tempSinkHelper.m_OptionBtnClickDelegate = handler;
                m_aEventSinkHelpers.Add(tempSinkHelper);
            }
        }

        /// <summary>
        /// Removes the first sink whose OptionBtnClick delegate matches, and later sinks holding
        /// the same handler stay advised.
        /// </summary>
        public void remove_OptionBtnClick(_IVSSpellEvents_OptionBtnClickEventHandler handler)
        {
            lock (this)
            {
                if (m_aEventSinkHelpers == null) return;

                int mycount = m_aEventSinkHelpers.Count;
                
                for (int i = 0; i < mycount; i++)
                {
                    _IVSSpellEvents_SinkHelper tempSinkHelper = (_IVSSpellEvents_SinkHelper) m_aEventSinkHelpers[i];

                    if ((tempSinkHelper.m_OptionBtnClickDelegate != null) && 
                        (tempSinkHelper.m_OptionBtnClickDelegate.Equals(handler)))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);

                        if (mycount <= 1)
                        {
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern, and the Suggestion handler gets two shorts by ref through its sink.
        /// </summary>
        public void add_Suggestion(_IVSSpellEvents_SuggestionEventHandler handler)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null) { Init(); }

                _IVSSpellEvents_SinkHelper tempSinkHelper = new _IVSSpellEvents_SinkHelper();
                int tempCookie = 0;

                m_ConnectionPoint.Advise(tempSinkHelper, out tempCookie);
                
                tempSinkHelper.m_dwCookie = tempCookie;
                tempSinkHelper.m_SuggestionDelegate = handler;
                m_aEventSinkHelpers.Add(tempSinkHelper);
            }
        }

        /// <summary>
        /// Matching runs in list order, so the earliest-added equal Suggestion handler is the one
        /// removed.
        /// </summary>
        public void remove_Suggestion(_IVSSpellEvents_SuggestionEventHandler handler)
        {
            lock (this)
            {
                if (m_aEventSinkHelpers == null) return;

                int mycount = m_aEventSinkHelpers.Count;
                
                for (int i = 0; i < mycount; i++)
                {
                    _IVSSpellEvents_SinkHelper tempSinkHelper = (_IVSSpellEvents_SinkHelper) m_aEventSinkHelpers[i];

                    if ((tempSinkHelper.m_SuggestionDelegate != null) && 
                        (tempSinkHelper.m_SuggestionDelegate.Equals(handler)))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);

                        if (mycount <= 1)
                        {
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as add_BadWord for HelpBtnClick, whose handler takes no arguments.
        /// </summary>
        public void add_HelpBtnClick(_IVSSpellEvents_HelpBtnClickEventHandler handler)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null) { Init(); }

                _IVSSpellEvents_SinkHelper tempSinkHelper = new _IVSSpellEvents_SinkHelper();
                int tempCookie = 0;

                m_ConnectionPoint.Advise(tempSinkHelper, out tempCookie);
                
                tempSinkHelper.m_dwCookie = tempCookie;
                tempSinkHelper.m_HelpBtnClickDelegate = handler;
                m_aEventSinkHelpers.Add(tempSinkHelper);
            }
        }

        /// <summary>
        /// Same as remove_BadWord on the HelpBtnClick field. A null handler matches nothing, since
        /// Equals on a stored delegate returns false for null.
        /// </summary>
        public void remove_HelpBtnClick(_IVSSpellEvents_HelpBtnClickEventHandler handler)
        {
            lock (this)
            {
                if (m_aEventSinkHelpers == null) return;

                int mycount = m_aEventSinkHelpers.Count;
                
                for (int i = 0; i < mycount; i++)
                {
                    _IVSSpellEvents_SinkHelper tempSinkHelper = (_IVSSpellEvents_SinkHelper) m_aEventSinkHelpers[i];

                    if ((tempSinkHelper.m_HelpBtnClickDelegate != null) && 
                        (tempSinkHelper.m_HelpBtnClickDelegate.Equals(handler)))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);

                        if (mycount <= 1)
                        {
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern for DialogAction. If Init or Advise throws, the lock statement still
        /// releases the lock and no sink is recorded.
        /// </summary>
        public void add_DialogAction(_IVSSpellEvents_DialogActionEventHandler handler)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null) { Init(); }

                _IVSSpellEvents_SinkHelper tempSinkHelper = new _IVSSpellEvents_SinkHelper();
                int tempCookie = 0;

                m_ConnectionPoint.Advise(tempSinkHelper, out tempCookie);
                
                tempSinkHelper.m_dwCookie = tempCookie;
                tempSinkHelper.m_DialogActionDelegate = handler;
                m_aEventSinkHelpers.Add(tempSinkHelper);
            }
        }

        /// <summary>
        /// Same as remove_BadWord on the DialogAction field, and if this was the only sink left,
        /// the connection point is released.
        /// </summary>
        public void remove_DialogAction(_IVSSpellEvents_DialogActionEventHandler handler)
        {
            lock (this)
            {
                if (m_aEventSinkHelpers == null) return;

                int mycount = m_aEventSinkHelpers.Count;
                
                for (int i = 0; i < mycount; i++)
                {
                    _IVSSpellEvents_SinkHelper tempSinkHelper = (_IVSSpellEvents_SinkHelper) m_aEventSinkHelpers[i];

                    if ((tempSinkHelper.m_DialogActionDelegate != null) && 
                        (tempSinkHelper.m_DialogActionDelegate.Equals(handler)))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);

                        if (mycount <= 1)
                        {
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern for Checking, with one short passed by ref.
        /// </summary>
        public void add_Checking(_IVSSpellEvents_CheckingEventHandler handler)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null) { Init(); }

                _IVSSpellEvents_SinkHelper tempSinkHelper = new _IVSSpellEvents_SinkHelper();
                int tempCookie = 0;

                m_ConnectionPoint.Advise(tempSinkHelper, out tempCookie);
                
                tempSinkHelper.m_dwCookie = tempCookie;
                tempSinkHelper.m_CheckingDelegate = handler;
                m_aEventSinkHelpers.Add(tempSinkHelper);
            }
        }

        /// <summary>
        /// Same as remove_BadWord on the Checking field.
        /// </summary>
        public void remove_Checking(_IVSSpellEvents_CheckingEventHandler handler)
        {
            lock (this)
            {
                if (m_aEventSinkHelpers == null) return;

                int mycount = m_aEventSinkHelpers.Count;
                
                for (int i = 0; i < mycount; i++)
                {
                    _IVSSpellEvents_SinkHelper tempSinkHelper = (_IVSSpellEvents_SinkHelper) m_aEventSinkHelpers[i];

                    if ((tempSinkHelper.m_CheckingDelegate != null) && 
                        (tempSinkHelper.m_CheckingDelegate.Equals(handler)))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);

                        if (mycount <= 1)
                        {
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern for TypingError, whose handler gets two ints and a short by ref.
        /// </summary>
        public void add_TypingError(_IVSSpellEvents_TypingErrorEventHandler handler)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null) { Init(); }

                _IVSSpellEvents_SinkHelper tempSinkHelper = new _IVSSpellEvents_SinkHelper();
                int tempCookie = 0;

                m_ConnectionPoint.Advise(tempSinkHelper, out tempCookie);
                
                tempSinkHelper.m_dwCookie = tempCookie;
                tempSinkHelper.m_TypingErrorDelegate = handler;
                m_aEventSinkHelpers.Add(tempSinkHelper);
            }
        }

        /// <summary>
        /// Same as remove_BadWord on the TypingError field. An exception from Unadvise leaves the
        /// sink already removed from the list and the connection point still held.
        /// </summary>
        public void remove_TypingError(_IVSSpellEvents_TypingErrorEventHandler handler)
        {
            lock (this)
            {
                if (m_aEventSinkHelpers == null) return;

                int mycount = m_aEventSinkHelpers.Count;
                
                for (int i = 0; i < mycount; i++)
                {
                    _IVSSpellEvents_SinkHelper tempSinkHelper = (_IVSSpellEvents_SinkHelper) m_aEventSinkHelpers[i];

                    if ((tempSinkHelper.m_TypingErrorDelegate != null) && 
                        (tempSinkHelper.m_TypingErrorDelegate.Equals(handler)))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);

                        if (mycount <= 1)
                        {
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern for TypingOK, whose handler gets two ints by value.
        /// </summary>
        public void add_TypingOK(_IVSSpellEvents_TypingOKEventHandler handler)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null) { Init(); }

                _IVSSpellEvents_SinkHelper tempSinkHelper = new _IVSSpellEvents_SinkHelper();
                int tempCookie = 0;

                m_ConnectionPoint.Advise(tempSinkHelper, out tempCookie);
                
                tempSinkHelper.m_dwCookie = tempCookie;
                tempSinkHelper.m_TypingOKDelegate = handler;
                m_aEventSinkHelpers.Add(tempSinkHelper);
            }
        }

        /// <summary>
        /// Same as remove_BadWord on the TypingOK field.
        /// </summary>
        public void remove_TypingOK(_IVSSpellEvents_TypingOKEventHandler handler)
        {
            lock (this)
            {
                if (m_aEventSinkHelpers == null) return;

                int mycount = m_aEventSinkHelpers.Count;
                
                for (int i = 0; i < mycount; i++)
                {
                    _IVSSpellEvents_SinkHelper tempSinkHelper = (_IVSSpellEvents_SinkHelper) m_aEventSinkHelpers[i];

                    if ((tempSinkHelper.m_TypingOKDelegate != null) && 
                        (tempSinkHelper.m_TypingOKDelegate.Equals(handler)))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);

                        if (mycount <= 1)
                        {
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Only casts and stores the container, and the cast throws InvalidCastException if the
        /// object does not implement IConnectionPointContainer. No connection is made until the
        /// first add_.
        /// </summary>
        public _IVSSpellEvents_EventProvider(object container)
        {
            m_ConnectionPointContainer = (IConnectionPointContainer) container;
        }

        /// <summary>
        /// Dispose can be called more than once, since a second call finds no connection point and
        /// only clears the fields again. The provider stays usable afterwards, because a later add_
        /// runs Init again against the same container.
        /// </summary>
        public void Dispose()
        {
            Finalize(); 
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unadvises every sink still in the list and releases the connection point, leaving both
        /// fields null as after the last remove. Nothing thrown here leaves Dispose.
        /// </summary>
        public void Finalize()
        {
            lock (this)
            {
                try
                {
                    // Returning here still runs the finally block, which leaves both fields null.
                    if (m_ConnectionPoint == null) return;
                    foreach (_IVSSpellEvents_SinkHelper tempSinkHelper in m_aEventSinkHelpers)
                    {
                        // Each Unadvise has its own try, so one failed cookie does not stop the
                        // rest from being unadvised.
                        try { m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie); } catch (Exception) { }
                    }
                    Marshal.ReleaseComObject(m_ConnectionPoint);
                }
                catch (Exception) { }
                finally
                {
                    m_ConnectionPoint = null;
                    m_aEventSinkHelpers = null;
                }
            }
        }

        #region Private instances of this object.

        /// <summary>
        /// Set once by the constructor and kept after teardown, which lets a later add_ look the
        /// connection point up again.
        /// </summary>
        private IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Holds one sink helper per subscription, in order of adding. Init creates it, and it is
        /// set to null together with the connection point.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Null until the first add_ and again after the last removal or Finalize. The add_ methods
        /// test this field, while the remove_ methods test the list.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;

        #endregion
    }
}
