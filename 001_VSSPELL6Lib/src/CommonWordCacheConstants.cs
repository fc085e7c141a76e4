/*
 * Numbered choices of common-word cache, with zero for no cache.
 */
namespace VSSPELL6Lib
{
    using System;
    
    [Serializable]    
	public enum CommonWordCacheConstants
	{		
		vsspellNoCommonCache = 0,		
		vsspellEnglishCommonCache = 1,		
		vsspellSpanishCommonCache = 2,	
	}
}
