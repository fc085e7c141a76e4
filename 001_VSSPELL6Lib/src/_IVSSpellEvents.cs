namespace VSSPELL6Lib
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The component's outgoing event interface; its GUID is the one the provider's Init asks the
    /// container for.
    /// </summary>
    [Guid("0876912f-33bd-11d3-bd95-b44cfe3a3c4b"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport]
    public interface _IVSSpellEvents
    {
        void BadWord(ref short a);
        void Changed();
        void Complete(ref short a);
        void OptionBtnClick();
        void Suggestion(ref short a, ref short b);
        void HelpBtnClick();
        void DialogAction(ref short a);
        void Checking(ref short a);
        void TypingError(int a, int b, ref short c);
        void TypingOK(int a, int b);
    }

    /// <summary>
    /// The add_/remove_ pair of each event, as the provider writes them. The runtime builds the
    /// provider named here for a caller that subscribes.
    /// </summary>
    [ComEventInterface(typeof(_IVSSpellEvents), typeof(_IVSSpellEvents_EventProvider))]
    [ComVisible(false)]
    public interface _IVSSpellEvents_Event
    {
        void add_BadWord(_IVSSpellEvents_BadWordEventHandler handler);
        void remove_BadWord(_IVSSpellEvents_BadWordEventHandler handler);
        void add_Changed(_IVSSpellEvents_ChangedEventHandler handler);
        void remove_Changed(_IVSSpellEvents_ChangedEventHandler handler);
        void add_Complete(_IVSSpellEvents_CompleteEventHandler handler);
        void remove_Complete(_IVSSpellEvents_CompleteEventHandler handler);
        void add_OptionBtnClick(_IVSSpellEvents_OptionBtnClickEventHandler handler);
        void remove_OptionBtnClick(_IVSSpellEvents_OptionBtnClickEventHandler handler);
        void add_Suggestion(_IVSSpellEvents_SuggestionEventHandler handler);
        void remove_Suggestion(_IVSSpellEvents_SuggestionEventHandler handler);
        void add_HelpBtnClick(_IVSSpellEvents_HelpBtnClickEventHandler handler);
        void remove_HelpBtnClick(_IVSSpellEvents_HelpBtnClickEventHandler handler);
        void add_DialogAction(_IVSSpellEvents_DialogActionEventHandler handler);
        void remove_DialogAction(_IVSSpellEvents_DialogActionEventHandler handler);
        void add_Checking(_IVSSpellEvents_CheckingEventHandler handler);
        void remove_Checking(_IVSSpellEvents_CheckingEventHandler handler);
        void add_TypingError(_IVSSpellEvents_TypingErrorEventHandler handler);
        void remove_TypingError(_IVSSpellEvents_TypingErrorEventHandler handler);
        void add_TypingOK(_IVSSpellEvents_TypingOKEventHandler handler);
        void remove_TypingOK(_IVSSpellEvents_TypingOKEventHandler handler);
    }

    public delegate void _IVSSpellEvents_BadWordEventHandler(ref short a);
    public delegate void _IVSSpellEvents_ChangedEventHandler();
    public delegate void _IVSSpellEvents_CompleteEventHandler(ref short a);
    public delegate void _IVSSpellEvents_OptionBtnClickEventHandler();
    public delegate void _IVSSpellEvents_SuggestionEventHandler(ref short a, ref short b);
    public delegate void _IVSSpellEvents_HelpBtnClickEventHandler();
    public delegate void _IVSSpellEvents_DialogActionEventHandler(ref short a);
    public delegate void _IVSSpellEvents_CheckingEventHandler(ref short a);
    public delegate void _IVSSpellEvents_TypingErrorEventHandler(int a, int b, ref short c);
    public delegate void _IVSSpellEvents_TypingOKEventHandler(int a, int b);
}
