/*
 * Holds one data group's variables and its linked list of cases (each case has values, constraint
 * codes and a group number) in natively allocated memory. It works on them through shared
 * zenraraLib state. Variable names are packed into one text buffer and matched to dictionary
 * definitions. SampleMoments and DataMatrix walk the list from FirstObservation. doit steps
 * through the Observations array by index, points the shared case buffers at each case and runs
 * onecase on it. Dispose releases this memory first and the token store last.
 */
using System;

public unsafe partial class AmyReader : IDisposable {
	protected readonly TokenMem amytoke = new TokenMem();
	protected int myNvdefs =0;
	protected int myNvdict = 0;
	protected VariableDefinition * myVdefs = null;
	public Dictionary * myDictp = null;
	protected Variable * m_Variables = null;
	public int m_nvariables, m_SampleSize;
	public char * myVariableText = null;
	protected string GroupName = null;
	protected string DataPathName = null;
	public CObservation * FirstObservation  = null;
	public CObservation * * Observations  = null;
	public AmyReader next = null;
	public bool CreationError = false;
	int m_SampleSizeVariableNumber;
	/// <summary>
	/// Observations and m_Variables are always freed. The name text, the definitions and the
	/// dictionary are freed only when CreationError is false.
	/// </summary>
	void ReleaseMemory()
	{
		C.ZenraraLib.deleteArray (  Observations );
		C.ZenraraLib.deleteArray (  m_Variables );
		if ( !CreationError )
		{
			C.ZenraraLib.free( myVariableText );
			C.ZenraraLib.deleteArray( myVdefs );
			if ( myDictp != null )
			{
				zenraraLib.dtor( myDictp );
				zenraraLib.delete( myDictp );
			}
		}
	}
	public char * askVariableName(int variablenumber)
	{
		return (char *) this.m_Variables[variablenumber].NamePointer;
	}
	public double * valueArray()
	{
		return zenraraLib.CaseValues;
	}
	/// <summary>
	/// doit points CaseValues at the current case's X, so this writes straight into that stored
	/// case.
	/// </summary>
	public void treatAsObserved(int variablenumber, double value)
	{
	zenraraLib.CaseValues[variablenumber] = value;
	}
	/// <summary>
	/// The caller's buffer must hold m_nvariables doubles for every case. They are written case by
	/// case in list order, with each case's variables kept together.
	/// </summary>
	public int DataMatrix(double * x)
	{
		CObservation *            p;
		p = FirstObservation;

		if ( p != null) {
			int i;
			do {
				for ( i = 0; i < m_nvariables; i ++ )
				{
					* x++ = p->X[ i ];
				}
				p = p->next;
			} while ( p != null);
		}
		return 0;
	}
	public int GetSampleSizeSingleGibbsGroup(int groupNumber, ref int sampleSize)
	{
		int i = 0;
		CObservation *p;

		p = FirstObservation;
		if ( p != null ) {
			do {
				if (p->group_number == groupNumber)
					i++;
				p = p->next;
			} while (p != null);
		}
		sampleSize = i;
		return 0;
	}


	/// <summary>
	/// Both passes skip cases from other groups only when flagMixtureModeling is nonzero. SampleCov
	/// is packed lower-triangular with (m_nvariables+1)*m_nvariables/2 entries. For 2 variables the
	/// entries are (0,0), (1,0), (1,1).
	/// </summary>
	public int SampleMoments(double * SampleMeans, double * SampleCov, int Unbiased, int groupNumber, int flagMixtureModeling)
	{
		int i, j, SampleSize;
		double h;
		CObservation *p;
		int k, l;
		double *Array1, xp;
		long nn, n1; int c;
		double *m;
		bool allCases;
		allCases = (flagMixtureModeling==0);
		c = 0;
		if ( 0 < m_nvariables) {
			do {
				SampleMeans[c] = 0;
				c += 1;
			} while ( c < m_nvariables);
		}
		i = 0;
		if ( 0 < (m_nvariables + 1) * m_nvariables / 2 ) {
			do {
				SampleCov[i] = 0;
				i += 1;
			} while ( i < (m_nvariables + 1) * m_nvariables / 2 );
		}
		SampleSize = 0;


		p = FirstObservation;
		if ( p != null) {
			do {
				if ((allCases) || (p->group_number == groupNumber))
				{
					m = p->X;
					i = 0;
					if (0 < m_nvariables) {
						do {
							SampleMeans[i] = SampleMeans[i] + *m;
							m++;
							i += 1;
						} while ( i < m_nvariables);
					}
					SampleSize += 1;
				}
				p = p->next;
			} while ( p != null);
		}


		h = 1.0 / SampleSize;




		for ( n1 = 0; n1 < m_nvariables; n1 ++ )
			SampleMeans[n1] *= h;




		p = FirstObservation ;
		if (p != null ) {
			do {
				if ((allCases) || (p->group_number == groupNumber))
				{
					xp = p->X ;
					j = 0;
					if ( 0 < m_nvariables ) {
						Array1 = SampleMeans;
						// nn and n1 are offsets from SampleMeans, so Array1[nn] is x[j] and
						// Array1[n1] is Deviations[j]. The line below therefore stores x[j] minus
						// mean[j].
						nn = xp - SampleMeans;
						n1 = zenraraLib.Deviations - SampleMeans;
						do {
							Array1[n1] =  Array1[nn] - *Array1  ;
							j += 1;
							Array1 ++;
						} while ( j < m_nvariables);
					}
					nn = 0;
					k = 0;
					if ( 0 < m_nvariables ) {
						Array1 = zenraraLib.Deviations;
						do {
							// Row k adds Deviations[c]*Deviations[k] for c = 0..k, filling the
							// packed triangle in row order.
							c = 0;
							if (0 <= k  ) {
								do {
									SampleCov[nn] = zenraraLib.Deviations[c] * *Array1 + SampleCov[nn];
									nn += 1;
									c += 1;
								} while ( c <= k );
							}
							k += 1;
							Array1 ++;
						} while ( k < m_nvariables );
					}
				}
				p = p->next ;
			} while ( p != null );
		}


		h = SampleSize;
		// With Unbiased set, 4 cases divide the sums by 3. Otherwise they divide by 4.
		if ( Unbiased != 0 )
			h = 1.0 / (h - 1);
		else
			h = 1.0 / h;

		l = 0;
		if ( 0 < ( m_nvariables + 1) * m_nvariables / 2 ) {
			do {
				SampleCov[l] *= h;
				l += 1;
			} while ( l < (m_nvariables + 1) * m_nvariables / 2 );
		}
		return 0;
	}
	/*****     this is really sampling -- a very incorrectly named function ******/
    public int doit(int flagMixtureModeling, int groupNumber, double * estimated_means, double * estimated_cov, int LowCase, int HiCase, ZenvoNix.CZenraraRanGen ARand)
	{

		// LowCase and HiCase are 1-based and inclusive, and 0 selects the first or last case. The
		// loop index is zero-based, so LowCase 3 starts at Observations[2].
		if ( LowCase == 0 )
			LowCase = 1;
		

		if ( HiCase == 0 )
			HiCase = m_SampleSize;

		/* preliminaries -- get the SampleMeans and SampleMomentsMatrix */


		if ( LowCase == 1 )
			C.ZenraraLib.dmmcpy ( m_nvariables, estimated_cov, zenraraLib.Moms, zenraraLib.temp2 ) ;

		zenraraLib.chk();
		zenraraLib.CurrentObservation = null ;
		int i = LowCase - 1;
		if ( i < HiCase)
		{
			do
			{
				zenraraLib.CurrentObservation = Observations[ i ] ;
				if ((flagMixtureModeling == 0) || (zenraraLib.CurrentObservation->group_number == groupNumber)) {
					zenraraLib.CaseValues = zenraraLib.CurrentObservation->X;
					zenraraLib.Constraints = zenraraLib.CurrentObservation->Status;
					zenraraLib.chk();
					int j = 0;
					if ( 0 < m_nvariables )
					{
						do
						{
							// Unconstrained values for which xAskConstSingleCase returns nonzero
							// are replaced by the estimated mean before onecase runs.
							if (( zenraraLib.Constraints [ j ] ==  zenraraLib.ConstraintUnconstrained() ) && zenraraLib.xAskConstSingleCase (j,estimated_cov) ) {
								zenraraLib.chk();
								this.treatAsObserved (j, estimated_means [ j ] ) ;
								zenraraLib.chk();
							}
							j ++;
						} while ( j < m_nvariables ) ;
					}
					zenraraLib.chk();




					// A nonzero result from onecase ends the whole range at once with 1, leaving
					// the remaining cases untouched.
					if ( onecase ( m_nvariables, estimated_means, zenraraLib.Moms, ARand ) != 0 )
						return 1;
				}
				i ++;
			} while ( i < HiCase ) ;
		}

		zenraraLib.chk();
        return 0;
	}
	public int KeyVariableDef(int currentVdefNo, char * variableName) {
		char * tokenp;
		int k;
		// The name is copied into the token store first, so the definition keeps a pointer that
		// outlives the caller's buffer.
		tokenp = amytoke.AddToken(variableName);
		if (zenraraLib._wvariablesetdef ( this.myDictp, tokenp, myVdefs + currentVdefNo ) == 0)
			k = 0;
		else
			k = 1;
		return k;
	}
	public int KeySelect(char * s1, char *  s2) {
		return 0;
	}

	public int KeyWeight(char * s) {
		zenraraLib.runningWeightName = amytoke.AddToken(s);
		return 0;
	}
	protected int isKeyword(int i) {
		// A token counts as a keyword when its first character is a backslash, the same character
		// TokenMem.KeyChar returns.
		return (   *this.amytoke.token(i) == '\\' )   ? 1 : 0;
	}
	protected int write_a_fast_record(int nvariables) {

		int k, l;
		k = 0;
		if ( 0 < nvariables) {
			do {
				// The counts add onto the case's existing values. Fixed and parameterized codes
				// are counted in neither.
				if ( zenraraLib.Constraints[ k ] == zenraraLib.ConstraintUnconstrained() )
					zenraraLib.CurrentObservation->unconstrained += 1;
				else if ( zenraraLib.Constraints[ k ] != zenraraLib.ConstraintFixed() && ( zenraraLib.Constraints[ k ] != zenraraLib.ConstraintParameterized() ) )
					zenraraLib.CurrentObservation->constrained =  zenraraLib.CurrentObservation->constrained + 1;
				++k ;
			} while ( k < nvariables );
		}
		return 0;
	}
	protected void amy_variables_to_memory(RawDataFile *raw, int flagMixtureModeling)
	{
		char *s;
		int i;

		// The size is doubled because each char takes two bytes, giving room for total_nchars
		// characters.
		myVariableText = (char *) C.ZenraraLib.malloc( (uint) ( raw->total_nchars << 1) );
		m_nvariables = raw->nvariables;
		createVariables();
		zenraraLib.xReadVariableNames(raw);

		if (flagMixtureModeling != 0)
			zenraraLib.xReadVariableNames(raw, this.myVariableText);
		s = myVariableText ;
		for (i = 0; i < m_nvariables; i++)              /* look up each variable name */
		{
			Variable *p;
			VariableDefinition *q;
			char *t;

			p = m_Variables + i;
			p->NamePointer = (nint)s;
			zenraraLib.xReadVariableNames(raw, s);


			// A name with no dictionary entry falls back to the first definition, myVdefs[0].
			if  ( ( ( q = zenraraLib.xlookup(this.myDictp, s) ) )== null   )
				q = myVdefs;
			p->VariableDefinitionPointer = (nint) q;
			q->used = 1;
			/* advance s to character after next null */
			t = s;
			while (*t != 0) t++;
			// Names sit back to back, each ended by a null, so s moves to the next name.
			s = t + 1;
		}

	}
	protected int variablename_to_number( char * x) {
		int k = 0 ;
		if (0 < m_nvariables ) {
			// Names are compared without regard to case. The result is a zero-based index, or -1
			// when nothing matches or there are no variables.
			while ( C.ZenraraLib._wcsicmp( (char *) m_Variables[k].NamePointer , x ) != 0 )
				if ( ++k >= m_nvariables )
					return -1 ;
			return k;
		}
		return -1 ;
	}

	/// <summary>
	/// Both strings may hold alternatives separated by '|', and every pairing reaches
	/// final_constraint. For "a|b" and "c", the pair ("b","c") is tried first, then ("a","c"). Each
	/// '|' is cut to a null for the inner call and put back before returning 0. The first nonzero
	/// result returns 1.
	/// </summary>
	protected int create_fastfile_lessthan( char * s1,  char * s2, int this_variablenumber) {
		char *j, k;



		j = C.ZenraraLib.wcschr( s1, '|');
		if (j != null) {
			if (create_fastfile_lessthan(j + 1, s2, this_variablenumber) != 0)
				return 1;
			else {
				*j = '\0';
				if (create_fastfile_lessthan(s1, s2, this_variablenumber) != 0)
					return 1;
				else {
					*j = '|';
					return 0;
				}
			}
		}

		k = C.ZenraraLib.wcschr(s2, '|');
		if (k != null)	{
			if (create_fastfile_lessthan(s1, k + 1, this_variablenumber) != 0)
				return 1;
			else {
				*k = '\0';
				if (create_fastfile_lessthan(s1, s2, this_variablenumber) != 0)
					return 1;
				else {
					*k = '|';
					return 0;
				}
			}
		}
		if ( final_constraint(s1, s2, this_variablenumber) == 0 )
			return 0;
		else
			return 1;
	}
	protected Variable * askVariable(int i)
	{
		return this.m_Variables + i;
	}


	protected void createVariables() {
		Variable * s;
		int i;
		Variable *x;

		uint v = ( uint ) this.m_nvariables;
		uint bytes;
		// Counts above 0x1fffffff, including negative counts cast to uint, request 0xffffffff
		// bytes instead of computing a product.
		if ( v <= 0x1fffffff ) {
			bytes = v * (uint) sizeof(Variable) ;
		}else {
			bytes = 0xffffffff ;
		}

		s = (Variable *) C.ZenraraLib.newArray(bytes);
		try {
			if (s != null) {
				x = s;
				// Every element is set up by xManNull, counting down from v-1 to 0.
				i = (int)(v - 1);
				if (i >= 0 )
				{
					do {
						zenraraLib.xManNull(x);
						x++;
						i -= 1;
					} while (i >= 0);

				}
				m_Variables = s;

			}else {
				// A failed allocation leaves m_Variables null rather than throwing here.
				m_Variables = null;

			}
		}catch (Exception ) {
			// Any exception while setting up elements frees the array and is then rethrown.
			C.ZenraraLib.deleteArray(s);
			throw;
		}
	}
	[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose (bool disposing) {
		if (disposing) {
			try {
				this.ReleaseMemory() ;
			}finally {
				// The token store is disposed even if ReleaseMemory throws.
				this.amytoke.Dispose();
			}
		}
	}
	public void Dispose() {
		this.Dispose (true);
		System.GC.SuppressFinalize (this);
	}
}
