/*
 * Keeps tokens as null-terminated copies packed back to back in one text buffer, plus a parallel
 * array of pointers to each token's start. Tokens are only ever appended, and their pointers stay
 * valid until Dispose frees both buffers.
 */
using System;

public unsafe partial class TokenMem : IDisposable {
	protected char * itsText;
	protected char * * itsTokens;
	protected int nchars;
	protected int itsNtokens;
	void ReleaseMemory()
	{
		C.ZenraraLib.free( itsTokens );
		C.ZenraraLib.free( itsText );
	}
	public char * AddToken(char * s)
	{
		/* add token s[] to our lists, return pointer to the token. */
		char ch;
		// The new token starts where the last token's terminator ended.
		char * result = itsText + nchars ;

		itsTokens[ itsNtokens ] = result;
		itsNtokens++;
		
		ch = * s;
		while ( ch != 0 )
		{
			itsText[ nchars ] = ch;
			nchars++;
			s ++;
			ch = * s;
		}
		itsText[ nchars ] = '\0';
		nchars ++;
		return result;
	}
	public char * * PointerToNextAddedToken()
	{
		return itsTokens + itsNtokens;
	}
	public int KeyChar()
	{
		return '\\';
	}
	public char * token(int i)
	{
		return itsTokens[ i ];
	}
	protected virtual void Dispose(bool disposing)
	{
		if (disposing) {
			this.ReleaseMemory();
		}
	}
	public void Dispose()
	{
		this.Dispose(true);
		System.GC.SuppressFinalize(this);
	}
}
