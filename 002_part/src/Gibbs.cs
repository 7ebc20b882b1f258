public unsafe partial class Gibbs {
	/// <summary>
	/// FirstAmy heads the list linked by next; amy is the reader DS_GoToGroup last selected.
	/// </summary>
	AmyReader FirstAmy;
	AmyReader amy;
	public Gibbs() {
	}
	/// <summary>
	/// Set the mixture modeling flag.
	/// </summary>
	/// <remarks>
	///     For normal mixture modeling use: DS_SetMixtureModeling(1)
	/// For usual Gibbs sampling use: DS_SetMixtureModeling(0)
	///
	/// </remarks>
	public void DS_SetMixtureModeling(int value)
	{
		zenraraLib.g_FlagMixtureModeling = value;
		// Turning mixture modeling on resets the current group to 1; turning it off leaves it as
		// is.
		if (value != 0)
			zenraraLib.currentGroupNumber = 1;
	}

		//******************************
		// Routine to check if the group number after the BEGINDATA statement
		// exists for GIBBS data processing.
		//
		//  Return 1 if group is empty or doesn't exist
		//  Return 0 otherwise
		//
		//******************************
	public int DS_GoToGroup(int GroupNumber)
	{
		int i;

		//****************
		// Dont go anywhere if group=0.
		//
		// Also return 0 to avoid problems!!!
		//*******************
		if (GroupNumber == 0)
			return 0;
		// Mixture mode only records the number, with no lookup, so any nonzero group returns 0 and
		// amy stays unchanged.
		if (zenraraLib.g_FlagMixtureModeling != 0) {
			/**********
			Set the group number and return
			**********/
			zenraraLib.currentGroupNumber = GroupNumber;
			return 0;
		}else {
			/**********
			Process the data for the straight Gibbs sampling
			**********/

			// *NOTICE*  the first item, item=0 means just repeat this command
			// to see if it is really here, and in this case return 0.


			amy = FirstAmy;
			if (FirstAmy == null)
				return 1;
			// find in the linked list FirstAmy
			i = 0;
			// Walks GroupNumber - 1 links, so group 3 is FirstAmy.next.next; a negative number
			// never enters the loop and selects FirstAmy.
			if (i < GroupNumber - 1) {
				do {
					amy = amy.next;
					if (amy == null)
						return 1;
					i++;
				} while (i < GroupNumber - 1);
			}
			return 0;
		}
	}


		//******************************
		// Routine to Sampling Moments instead of Full Sampling Moments.
		// This means that the Sampling Moments are not "Full" -- hence their
		// name. They are produced by equation 9.5C.  Full Sampling Moments
		// are produced by equation 9.16 for the inital Sampling Moments and
		// by equation C.7 for iterative Sampling Moments.
		//
		//******************************
	public int DS_ForceMC () {
		int a ;
		// Raises g_MonteMin to at least 1 and never lowers it.
		if (zenraraLib.g_MonteMin >= 1)
			a = zenraraLib.g_MonteMin;
		else
			a = 1;
		zenraraLib.g_MonteMin = a;
		return 0;
	}
	public int DS_AllowRankOrder() {
		zenraraLib.g_AllowRankOrder = 1;
		return 0;
	}


		//******************************
		// Routine to Sampling Moments instead of Full Sampling Moments.
		// This means that the Sampling Moments are not "Full" -- hence their
		// name. They are produced by equation 9.5C.  Full Sampling Moments
		// are produced by equation 9.16 for the inital Sampling Moments and
		// by equation C.7 for iterative Sampling Moments.
		//
		//******************************
	public int DS_ForceGibbs()
	{
		int i;

		// Raises g_MonteMin to at least 2 and never lowers it.
		if (zenraraLib.g_MonteMin >= 2)
			i = zenraraLib.g_MonteMin;
		else
			i = 2;
		zenraraLib.g_MonteMin = i;
		return 0;
	}


		//******************************
		// Routine to return the length of a variable name
		//
		// Parameter    VariableNumber:  Total Length of Variable Name
		//                         groupNumber = 0 is the continue with the latest call
		//                         groupNumber = 1, 2, ... is for goto that group number for data processing
		//                         VariableNumber = 1,2,...
		//
		// Last update on 4-17-2009
		//
		//******************************
		public int DS_VariableNameLength( int groupNumber, int VariableNumber, int * VariableNameLength )
		{

			char *s;
			char *variableName;

			if (  DS_GoToGroup(groupNumber) == 1) {
			    return 1;
			}


			// Check that Variable Number is an acceptable
			// Number

			if (VariableNumber < 1)
				return 1;
			if (VariableNumber > this.amy.m_nvariables)
				return 1;

			// Variable numbers are 1-based here and 0-based in AmyReader.
			variableName = this.amy.askVariableName(VariableNumber-1);
			s = variableName;
			while (*s != 0)
				s +=1;
			*VariableNameLength = (int)(s-variableName);
			return 0;
		}








		//******************************
		// Routine to use the variable number to find
		// the variable name.
		//
		// Parameter:     VariableNumber
		//                         groupNumber = 0 is the continue with the latest call
		//                         groupNumber = 1, 2, ... is for goto that group number for data processing
		//                         VariableNumber = 1,2,...
		//
		//
		// Last update on 4-17-2009
		//
		//******************************
		public int DS_VariableNameW( int groupNumber, int VariableNumber, ref string stringVName)
		{
		char *variableName;

			if (  DS_GoToGroup(groupNumber) == 1) {
			    return 1;
			}

			// Check that Variable Number is an acceptable
			// Number

			if (VariableNumber < 1)
				return 1;

			if (VariableNumber > this.amy.m_nvariables)
				return 1;

			variableName = this.amy.askVariableName(VariableNumber-1);
			// The string is a copy of the null-terminated name.
			stringVName = new string(variableName);
			return 0;
		}
		//******************************
		// Give the number of variables in Gibbs Analysis.
		//
		// Parameters:    groupNumber = 0 is the continue with the latest call
		//                groupNumber = 1, 2, ... is for goto that group number for data processing
		//
		// Last update on 4-17-2009
		//
		//******************************
	 	public int DS_NVariables( int groupNumber, ref int n ) {

			if (DS_GoToGroup(groupNumber) == 1) {
			    return 1;
			}

			n = this.amy.m_nvariables;
			return 0;
		}


		//******************************
		// Routine to give the overall sample size of
		// the data in Gibbs Analysis.
		//
		// Parameters:    groupNumber should be set to 1 for this routine.
		//                return n is the overall sample Size
		//
		// Last update on 4-17-2009
		//
		//******************************
		public int DS_GetGroupOneTotalSampleSize(ref int n)
		{
			if (DS_GoToGroup(1) == 1) {
			    return 1;
			}
			// Always the first reader's total, whatever group was selected before.
			n = amy.m_SampleSize;
			return 0;
		}
		//******************************
		// Routine to give the sample size for any group
		//        in Gibbs Analysis.  This is critical for Mixture Modeling
		//        data set which can be have many different group sample sizes.
		//
		// Parameters:    groupNumber is set to the 1 for total, 2 for group 1,...
		//                return n is the group or overall sample Size
		//
		// Last update on 1-17-2012
		//
		//******************************
		public int DS_GetSampleSize(int groupNumber, ref int n)
		{
			if (DS_GoToGroup(groupNumber) == 1) {
			    return 1;
			}
			// In mixture mode amy is not moved, so the count is taken over the current reader's
			// cases tagged with groupNumber.
			if (zenraraLib.g_FlagMixtureModeling != 0) {
				amy.GetSampleSizeSingleGibbsGroup(groupNumber, ref n);
				return 0;
			}else {
				n = amy.m_SampleSize;
				return 0;
			}
		}


		//******************************
		// Routine to give the developers a thousand spaces
        // to test new Sufficient Moments functions.  Internal Function.
		//
		//******************************
		public void DS_SetTest(int n)
		{
			zenraraLib.testValue = n;
		}


		//******************************
		// Routine to give the developers a thousand spaces
        // to test new Sufficient Moments functions. Internal Function.
		//
		//******************************
		public int DS_GetTest()
		{
			return zenraraLib.testValue;
		}






		//******************************
		// Routine to return a double value for the data.
		//
		// Parameters:    groupNumber = 0 use the continue with the latest call
		//                groupNumber = 1, 2, ... use the goto that group number for data processing
		//                CaseNo
		//                VariableNo
		// Return         0  if okay
		//                1  if it detects out of bounds
		//
		// Last update on 4-28-2009
		//
		//******************************
		public int DS_DataScalar( int groupNumber, int CaseNo, int VariableNo, ref double  value )
		{
			if (DS_GoToGroup(groupNumber) == 1) {
			    return 1;
			}
			return amy.DataScalar(CaseNo,VariableNo, ref value);
		}


		//******************************
		// Routine to datainfo vectors for the data.
		//
		// Parameters:    groupNumber = 0 use the continue with the latest call
		//                groupNumber = 1, 2, ... use the goto that group number for data processing
		//                CaseNo
		//                VariableNo
		// Return         0  if okay
		//                1  if it detects out of bounds
		//
		// Last update on 4-17-2009
		//
		//******************************
		public int DS_ConstraintTypeScalar( int groupNumber, int CaseNo, int VariableNo, ref int value)
		{
			if (DS_GoToGroup(groupNumber) == 1) {
			    return 1;
			}
			return amy.ConstraintTypeScalar(CaseNo, VariableNo, ref value);
		}

        public int DS_KeyEnd () {
            return this.amy.KeyEnd();
        }
		//******************************
		// Routine to close the Gibbs Reader and free memory
		//
		//******************************
		public int DS_GibbsClose()
		{


		AmyReader p;

			p = FirstAmy;
			if (FirstAmy != null)
			{
				do
				{
					// next is read after Dispose, which works because Dispose leaves next
					// untouched.
					p.Dispose();
					p = p.next;
				}
				while (p != null);
			}
			// Clearing both makes later non-mixture group lookups return 1.
			FirstAmy = amy = null;

			zenraraLib.CloseAmyReader();

		// Each printer's destructor runs before its storage is deleted.
		if ( zenraraLib.xlog != null )
		{
		zenraraLib.cxprinter_dtor( zenraraLib.xlog );
		zenraraLib.delete( zenraraLib.xlog );
		}

		if ( zenraraLib.xdefault != null )
		{
		zenraraLib.cxprinter_dtor( zenraraLib.xdefault );
		zenraraLib.delete( zenraraLib.xdefault );
		}
		return 0;
	}

}
