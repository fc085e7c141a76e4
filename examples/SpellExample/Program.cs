using System;
using System.Runtime.InteropServices;
using VSSPELL6Lib;
using VSSPELL6Lib.Stubs;

// Does the COM runtime's part: finds the event provider through the ComEventInterface attribute
// and builds it on the (stand-in) component, then subscribes, checks a text and unsubscribes.
class Program
{
    static void Main()
    {
        var spell = new VSSpell { Text = "helo wrld teh end" };
        spell.AddIgnoreAll("end");
        spell.AddChangeAll("teh", "the");

        var attr = (ComEventInterfaceAttribute)Attribute.GetCustomAttribute(typeof(_IVSSpellEvents_Event), typeof(ComEventInterfaceAttribute));
        var events = (_IVSSpellEvents_Event)Activator.CreateInstance(attr.EventProvider, new object[] { spell });

        _IVSSpellEvents_BadWordEventHandler badWord = (ref short action) => { Console.WriteLine("BadWord: ignore it from now on"); action = 1; };
        _IVSSpellEvents_ChangedEventHandler changed = () => Console.WriteLine("Changed");
        _IVSSpellEvents_CompleteEventHandler complete = (ref short count) => Console.WriteLine("Complete: {0} bad word(s)", count);
        events.add_BadWord(badWord);
        events.add_Changed(changed);
        events.add_Complete(complete);

        spell.CheckText();
        Console.WriteLine("Text now: {0}; ignore list: {1}, {2}, {3}", spell.Text, spell.get_IgnoreAll(0), spell.get_IgnoreAll(1), spell.get_IgnoreAll(2));

        events.remove_Changed(changed);
        Console.WriteLine("Changed handler removed; sinks advised: {0}", spell.SinkCount);
        ((IDisposable)events).Dispose();
        Console.WriteLine("Provider disposed; sinks advised: {0}", spell.SinkCount);
    }
}
