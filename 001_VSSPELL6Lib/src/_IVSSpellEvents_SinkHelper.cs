/*
 * Receives calls on the events interface from the COM object and forwards each to a managed
 * handler. The event provider makes one sink per subscription and fills one delegate field and the
 * cookie, so for a sink it made, one event method forwards and the others do nothing.
 */
namespace VSSPELL6Lib
{
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    
    /// <summary>
    /// With no class interface generated, COM sees the sink only through the events interface it
    /// implements.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _IVSSpellEvents_SinkHelper : _IVSSpellEvents
    {
        /// <summary>
        /// Internal, so sinks come only from code in this assembly. Each starts with cookie zero
        /// and no handlers.
        /// </summary>
        internal _IVSSpellEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_BadWordDelegate = null;
            m_ChangedDelegate = null;
            m_CompleteDelegate = null;
            m_OptionBtnClickDelegate = null;
            m_SuggestionDelegate = null;
            m_HelpBtnClickDelegate = null;
            m_DialogActionDelegate = null;
            m_CheckingDelegate = null;
            m_TypingErrorDelegate = null;
            m_TypingOKDelegate = null;
        }

        /// <summary>
        /// Each event method checks its field for null first, so events of other kinds, or events
        /// arriving before the provider sets the field, are skipped.
        /// </summary>
        public void BadWord(ref short a)
        {
            if (m_BadWordDelegate != null) m_BadWordDelegate(ref a);
        }

        public void Changed()
        {
            if (m_ChangedDelegate != null) m_ChangedDelegate();
        }

        public void Complete(ref short a)
        {
            if (m_CompleteDelegate != null) m_CompleteDelegate(ref a);
        }

        public void OptionBtnClick()
        {
            if (m_OptionBtnClickDelegate != null) m_OptionBtnClickDelegate();
        }

        /// <summary>
        /// Both shorts go to the handler by ref, so values it writes are seen by the caller of
        /// Suggestion.
        /// </summary>
        public void Suggestion(ref short a, ref short b)
        {
            if (m_SuggestionDelegate != null) m_SuggestionDelegate(ref a, ref b);
        }

        public void HelpBtnClick()
        {
            if (m_HelpBtnClickDelegate != null) m_HelpBtnClickDelegate();
        }

        public void DialogAction(ref short a)
        {
            if (m_DialogActionDelegate != null) m_DialogActionDelegate(ref a);
        }

        public void Checking(ref short a)
        {
            if (m_CheckingDelegate != null) m_CheckingDelegate(ref a);
        }

        public void TypingError(int a, int b, ref short c)
        {
            if (m_TypingErrorDelegate != null) m_TypingErrorDelegate(a, b, ref c);
        }

        public void TypingOK(int a, int b)
        {
            if (m_TypingOKDelegate != null) m_TypingOKDelegate(a, b);
        }

        public _IVSSpellEvents_BadWordEventHandler m_BadWordDelegate;
        public _IVSSpellEvents_ChangedEventHandler m_ChangedDelegate;
        public _IVSSpellEvents_CompleteEventHandler m_CompleteDelegate;
        public _IVSSpellEvents_OptionBtnClickEventHandler m_OptionBtnClickDelegate;
        public _IVSSpellEvents_SuggestionEventHandler m_SuggestionDelegate;
        public _IVSSpellEvents_HelpBtnClickEventHandler m_HelpBtnClickDelegate;
        public _IVSSpellEvents_DialogActionEventHandler m_DialogActionDelegate;
        public _IVSSpellEvents_CheckingEventHandler m_CheckingDelegate;
        public _IVSSpellEvents_TypingErrorEventHandler m_TypingErrorDelegate;
        public _IVSSpellEvents_TypingOKEventHandler m_TypingOKDelegate;
        /// <summary>
        /// Cookie from Advise, written by the provider and passed back to Unadvise to end this
        /// sink's connection.
        /// </summary>
        public int m_dwCookie;
    }
}
