using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using VSSPELL6Lib;
using VSSPELL6Lib.Stubs;
using Xunit;

public class SpellTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with a fresh component,
    /// provider and seen list.
    /// </summary>
    readonly VSSpell spell = new VSSpell { Text = "helo end" };
    readonly _IVSSpellEvents_Event events;
    readonly List<string> seen = new List<string>();

    public SpellTests()
    {
        // As the COM runtime does: the provider named by the ComEventInterface attribute, built on the component.
        var attr = (ComEventInterfaceAttribute)Attribute.GetCustomAttribute(typeof(_IVSSpellEvents_Event), typeof(ComEventInterfaceAttribute));
        Assert.Equal(typeof(_IVSSpellEvents), attr.SourceInterface);
        // The provider's constructor receives the component, which it uses as the connection point
        // container when handlers are added.
        events = (_IVSSpellEvents_Event)Activator.CreateInstance(attr.EventProvider, new object[] { spell });
    }

    [Fact]
    public void HandlersReceiveEventsAndRefValuesGoBack()
    {
        events.add_Checking((ref short a) => seen.Add("Checking"));
        // Setting the value to 1 makes CheckText add "helo" to the ignore list.
        events.add_BadWord((ref short a) => { seen.Add("BadWord"); a = 1; });
        events.add_Complete((ref short n) => seen.Add("Complete " + n));
        // With "end" ignored, only "helo" is bad, so Complete carries 1.
        spell.AddIgnoreAll("end");
        spell.CheckText();
        Assert.Equal(new[] { "Checking", "BadWord", "Complete 1" }, seen);
        // Index 1, because "end" was added first and sits at index 0.
        Assert.Equal("helo", spell.get_IgnoreAll(1));
    }

    [Fact]
    public void TypingEventsCarryTheirArguments()
    {
        events.add_TypingError((int a, int b, ref short c) => seen.Add("Error " + a + " " + b));
        events.add_TypingOK((a, b) => seen.Add("OK " + a + " " + b));
        // The last word is "end": start is LastIndexOf(' ') + 1 = 5 and length is 8 - 5 = 3, and
        // it is not ignored yet, so TypingError is raised.
        spell.CheckTyping(0);
        spell.AddIgnoreAll("end");
        spell.CheckTyping(0);
        Assert.Equal(new[] { "Error 5 3", "OK 5 3" }, seen);
    }

    [Fact]
    public void RemovingOneHandlerLeavesTheOthers()
    {
        _IVSSpellEvents_BadWordEventHandler first = (ref short a) => seen.Add("first");
        _IVSSpellEvents_BadWordEventHandler second = (ref short a) => seen.Add("second");
        events.add_BadWord(first);
        events.add_BadWord(second);
        // Only the second handler is left; nothing is ignored, so BadWord is raised for both
        // "helo" and "end".
        events.remove_BadWord(first);
        spell.CheckText();
        Assert.Equal(new[] { "second", "second" }, seen);
        // All the handlers of one provider share one sink.
        Assert.Equal(1, spell.SinkCount);
    }

    [Fact]
    public void HandlerAddedTwiceMustBeRemovedTwice()
    {
        _IVSSpellEvents_ChangedEventHandler changed = () => seen.Add("Changed");
        events.add_Changed(changed);
        events.add_Changed(changed);
        // The Complete handler keeps the sink connected after both Changed handlers are removed,
        // so SinkCount is still 1 at the end.
        events.add_Complete((ref short n) => { });
        // One of the two identical subscriptions is still in place, so the change of "helo" is
        // reported once.
        events.remove_Changed(changed);
        spell.AddChangeAll("helo", "hello");
        spell.CheckText();
        Assert.Equal(new[] { "Changed" }, seen);
        events.remove_Changed(changed);
        Assert.Equal(1, spell.SinkCount);
        Assert.Equal("hello end", spell.Text);
    }

    [Fact]
    public void RemovingAnUnknownHandlerDoesNothing()
    {
        // Removing a handler that was never added throws nothing.
        events.remove_HelpBtnClick(() => { });
        events.add_Suggestion((ref short a, ref short b) => { });
        // A new lambda is a different delegate from the one added, so the Suggestion handler and
        // its sink stay.
        events.remove_Suggestion((ref short a, ref short b) => { });
        Assert.Equal(1, spell.SinkCount);
    }

    [Fact]
    public void RemovingTheLastHandlerReleasesTheConnectionPoint()
    {
        _IVSSpellEvents_OptionBtnClickEventHandler click = () => { };
        events.add_OptionBtnClick(click);
        // The sink is unadvised first; this machine has no COM to release the connection point.
        Assert.Throws<PlatformNotSupportedException>(() => events.remove_OptionBtnClick(click));
        Assert.Equal(0, spell.SinkCount);
    }

    [Fact]
    public void DisposeUnadvisesEverySink()
    {
        events.add_DialogAction((ref short a) => seen.Add("DialogAction"));
        events.add_BadWord((ref short a) => seen.Add("BadWord"));
        ((IDisposable)events).Dispose();
        Assert.Equal(0, spell.SinkCount);
        spell.CheckText();
        Assert.Empty(seen);
        // The provider can still be used after Dispose: a new handler connects a sink again and
        // hears both bad words.
        events.add_BadWord((ref short a) => seen.Add("again"));
        spell.CheckText();
        Assert.Equal(new[] { "again", "again" }, seen);
    }

    [Fact]
    public void ComponentIsCalledThroughIVSSpell()
    {
        IVSSpell com = spell;
        com.AddChangeAll("teh", "the");
        Assert.Equal("teh", com.get_ChangeAll(0));
        Assert.Equal("the", com.get_ChangeAllTo(0));
        com.Clear();
        // Clear empties all three lists, so index 0 is out of range.
        Assert.Throws<ArgumentOutOfRangeException>(() => com.get_ChangeAll(0));
    }
}
