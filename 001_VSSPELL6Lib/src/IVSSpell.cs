/*
 * Declares a COM-imported interface through which managed code drives a spell-checking object.
 * Through it, callers set the dialog font, read indexed ignore-all and change-all entries, clear
 * state, check text, a window or typing by window handle, and add words to the ignore-all and
 * change-all lists.
 */
namespace VSSPELL6Lib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    [Guid("0876912d-33bd-11d3-bd95-b44cfe3a3c4b"), TypeLibType(0x1040)]
    [ComImport]
    public interface IVSSpell
    {
        [TypeLibFunc(0x40)]
        [DispId(-552)]
        void About();
        [SpecialName]
        [DispId(-512)]
        void let_DialogFont([In, MarshalAs(UnmanagedType.Interface), ComAliasName("stdole.IFontDisp")] stdole.IFontDisp pVal);
        
        /// <summary>
        /// This is an indexed property getter, and the BStr it returns is marshalled into a managed
        /// string.
        /// </summary>
        [SpecialName]
        [DispId(0x31)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string get_IgnoreAll(int Index);
        [SpecialName]
        [DispId(50)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string get_ChangeAll(int Index);
        [DispId(0x33)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [SpecialName]
        string get_ChangeAllTo(int Index);
        
        [DispId(0x35)]
        void Clear();
        [DispId(0x36)]
        void CheckText();
        [DispId(0x37)]
        void CheckWindow(int hWnd);
        [DispId(0x38)]
        void CheckTyping(int hWnd);
        
        [DispId(60)]
        void AddIgnoreAll([MarshalAs(UnmanagedType.BStr)] string Word);
        [DispId(0x3d)]
        void AddChangeAll([MarshalAs(UnmanagedType.BStr)] string Word, [MarshalAs(UnmanagedType.BStr)] string ChangeTo);
    }
}
