// Stand-in for the spell-checking COM component (a Windows COM control that can't be had here).
// It keeps its word lists for real and calls the sinks advised on its one connection point while
// it checks the words of Text. No dialog, window or font is shown.
namespace VSSPELL6Lib.Stubs
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    public class VSSpell : IVSSpell, IConnectionPointContainer, IConnectionPoint
    {
        const int CONNECT_E_NOCONNECTION = unchecked((int)0x80040200);
        readonly List<string> ignoreAll = new List<string>();
        readonly List<string> changeAll = new List<string>(), changeAllTo = new List<string>();
        readonly SortedDictionary<int, _IVSSpellEvents> sinks = new SortedDictionary<int, _IVSSpellEvents>();
        int nextCookie = 1;

        /// <summary>The text CheckText checks; words changed through the ChangeAll list are replaced in it.</summary>
        public string Text { get; set; } = "";
        public int SinkCount { get { return sinks.Count; } }

        public void About() { }
        public void let_DialogFont(stdole.IFontDisp pVal) { }
        public string get_IgnoreAll(int Index) { return ignoreAll[Index]; }
        public string get_ChangeAll(int Index) { return changeAll[Index]; }
        public string get_ChangeAllTo(int Index) { return changeAllTo[Index]; }
        public void Clear() { ignoreAll.Clear(); changeAll.Clear(); changeAllTo.Clear(); }
        public void AddIgnoreAll(string Word) { ignoreAll.Add(Word); }
        public void AddChangeAll(string Word, string ChangeTo) { changeAll.Add(Word); changeAllTo.Add(ChangeTo); }
        public void CheckWindow(int hWnd) { CheckText(); }

        /// <summary>
        /// Raises Checking (a handler that sets it to non-zero cancels), then for each word not in
        /// the ignore list either changes it (Changed) or raises BadWord; a handler that sets the
        /// BadWord value to 1 adds the word to the ignore list. Complete carries the bad word count.
        /// </summary>
        public void CheckText()
        {
            short cancel = 0;
            foreach (var s in Sinks()) s.Checking(ref cancel);
            if (cancel != 0) return;
            short bad = 0;
            string[] words = Text.Split(' ');
            for (int i = 0; i < words.Length; i++)
            {
                if (words[i].Length == 0 || ignoreAll.Contains(words[i])) continue;
                int change = changeAll.IndexOf(words[i]);
                if (change >= 0)
                {
                    words[i] = changeAllTo[change];
                    foreach (var s in Sinks()) s.Changed();
                    continue;
                }
                bad++;
                short action = 0;
                foreach (var s in Sinks()) s.BadWord(ref action);
                if (action == 1) ignoreAll.Add(words[i]);
            }
            Text = string.Join(" ", words);
            foreach (var s in Sinks()) s.Complete(ref bad);
        }

        /// <summary>Checks the last word typed: TypingError with its start and length, or TypingOK.</summary>
        public void CheckTyping(int hWnd)
        {
            int start = Text.LastIndexOf(' ') + 1, length = Text.Length - start;
            short action = 0;
            bool bad = length > 0 && !ignoreAll.Contains(Text.Substring(start));
            foreach (var s in Sinks())
                if (bad) s.TypingError(start, length, ref action); else s.TypingOK(start, length);
        }

        List<_IVSSpellEvents> Sinks() { lock (sinks) return new List<_IVSSpellEvents>(sinks.Values); }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            if (riid != typeof(_IVSSpellEvents).GUID) throw new COMException("no such connection point", CONNECT_E_NOCONNECTION);
            ppCP = this;
        }
        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) { throw new NotSupportedException(); }
        public void GetConnectionInterface(out Guid pIID) { pIID = typeof(_IVSSpellEvents).GUID; }
        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) { ppCPC = this; }
        public void Advise(object pUnkSink, out int pdwCookie)
        {
            lock (sinks) { pdwCookie = nextCookie++; sinks.Add(pdwCookie, (_IVSSpellEvents)pUnkSink); }
        }
        public void Unadvise(int dwCookie)
        {
            lock (sinks) if (!sinks.Remove(dwCookie)) throw new COMException("unknown cookie", CONNECT_E_NOCONNECTION);
        }
        public void EnumConnections(out IEnumConnections ppEnum) { throw new NotSupportedException(); }
    }
}
