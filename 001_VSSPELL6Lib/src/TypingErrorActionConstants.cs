/*
 * Numbered choices of what to do on a typing error.
 */
namespace VSSPELL6Lib
{
    using System;

    [Serializable]    
	public enum TypingErrorActionConstants
	{		
		vsspellNoAction = 0,		
		vsspellBeep = 1,		
		vsspellUnderline = 2,		
		vsspellBeepAndUnderline = 3,	
	}
}
