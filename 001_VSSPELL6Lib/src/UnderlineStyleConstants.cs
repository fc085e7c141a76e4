/*
 * Numbered underline styles, from none at zero to wiggly at four.
 */
namespace VSSPELL6Lib
{
    using System;

    [Serializable]    
	public enum UnderlineStyleConstants
	{		
		vsspellULNone = 0,		
		vsspellULInvert = 1,		
		vsspellULSingle = 2,		
		vsspellULDouble = 3,		
		vsspellULWiggly = 4,	
	}
}
