/*
 * Numbered choices of bad-word dialog, with zero for no dialog at all.
 */
namespace VSSPELL6Lib
{
    using System;

    [Serializable]    
	public enum BadWordDialogConstants
	{		
		vsspellNoDialog = 0,		
		vsspellEnglishDialog = 1,		
		vsspellSpanishDialog = 2,		
		vsspellGermanDialog = 3,		
		vsspellFrenchDialog = 4,	
	}
}
