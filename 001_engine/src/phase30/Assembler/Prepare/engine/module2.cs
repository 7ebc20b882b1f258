using System;
using System.Collections.Generic;
using System.Xml;
using ClassLibrary1;
using PXMLPackager3;

internal partial class Module1
{
	internal static unsafe void jiggle(int n, double* g, double* h, CEngine ce)
	{
		int num;
		double num2 = default(double);
		double num3 = 0.0;
		double num4 = default(double);
		double* ptr = default(double*);
		int num5 = default(int);
		double num6 = default(double);
		int num7 = 0;
		if (n > 0)
		{
			do
			{
				double num8 = g[num7];
				num3 = num8 * num8 + num3;
				num7++;
			}
			while (num7 < n);
		}
		double num9 = n;
		num3 = Math.Sqrt(num3 / num9);
		if (num3 < 1E-05)
		{
			num3 = 1.0;
		}
		num4 = 0.0;
		num5 = 0;
		if (n > 0)
		{
			do
			{
				double num10 = g_sn_inverse(ce.wichmanRNG);
				h[num5] = num10;
				num4 = num10 + num4;
				num5++;
			}
			while (num5 < n);
		}
		num4 /= num9;
		num2 = 0.0;
		num = 0;
		if (n > 0)
		{
			do
			{
				double num11 = h[num] - num4;
				h[num] = num11;
				num2 = num11 * num11 + num2;
				num++;
			}
			while (num < n);
		}
		num2 = Math.Sqrt(num2 / num9);
		if (num2 != 0.0)
		{
			double num12 = num3 * 0.05 / num2;
			num4 = 0.0;
			if (n > 0)
			{
				ptr = g;
				long num13 = (long)((byte*)h - (byte*)g);
				num6 = n;
				do
				{
					double num14 = *(double*)((byte*)ptr + num13) * num12 + ptr[0];
					ptr[0] = num14;
					num4 = num14 * num14 + num4;
					ptr += 1;
					num6 -= 1.0;
				}
				while (num6 > 0.0);
			}
			if (num4 != 0.0)
			{
				num4 = Math.Sqrt(num9 / num4);
				num = 0;
				if (n > 0)
				{
					do
					{
						g[num] = g[num] * num4;
						num++;
					}
					while (num < n);
				}
			}
		}
	}

	internal static unsafe void newt_killspread_init(CEngine ce)
	{
		if (ce.got[60] == 0)
		{
			return;
		}
		ce.newta_NBackedUpMoments = 0;
		group_record group_record = ce.first_group;
		group_record group_record2 = group_record;
		if (group_record2 != null)
		{
			int num = 0;
			do
			{
				int num2 = group_record2.nobsvm;
				num = (num2 + 1) * num2 / 2 + num;
				ce.newta_NBackedUpMoments = num;
				group_record2 = group_record2.next;
			}
			while (group_record2 != null);
		}
		ce.newta_BackedUpMoments = (double*)malloc((uint)(ce.newta_NBackedUpMoments * 8));
		int num4 = 0;
		group_record group_record3 = group_record;
		if (group_record3 != null)
		{
			do
			{
				int num5 = group_record3.nobsvm;
				int num7 = (num5 + 1) * num5 / 2;
				int num8 = 0;
				if (num8 < num7)
				{
					do
					{
						ce.newta_BackedUpMoments[num4] = group_record3.scov[num8];
						num4++;
						num8++;
					}
					while (num8 < num7);
				}
				group_record3 = group_record3.next;
			}
			while (group_record3 != null);
		}
	}

	internal static unsafe void newt_killspread_recover(CEngine ce)
	{
		if (ce.got[60] == 0)
		{
			return;
		}
		int num5 = 0;
		group_record group_record = ce.first_group;
		if (group_record != null)
		{
			do
			{
				int num = group_record.nobsvm;
				int num3 = (num + 1) * num / 2;
				int num4 = 0;
				if (num4 < num3)
				{
					double* ptr = ce.newta_BackedUpMoments + num5;
					num5 = num3 + num5;
					do
					{
						group_record.scov[num4] = ptr[0];
						ptr += 1;
						num4++;
					}
					while (num4 < num3);
				}
				group_record = group_record.next;
			}
			while (group_record != null);
		}
		free(ce.newta_BackedUpMoments);
	}

	internal static unsafe void newt_killspread(int n, double* x_L, double* y_L, double* g_L, double* h_L, double* d_L, double* e_L, double* f, int* ind, int* iter, CEngine.F_PassValueDelegate passValue, CEngine ce)
	{
		newt_killspread_init(ce);
		fw_z(ce.fw_za_L, ce.fw_zb_L, ce.fw_zscal_L, n, x_L, y_L, g_L, h_L, d_L, e_L, f, ind, iter, passValue, ce);
		newt_killspread_recover(ce);
	}

	internal static unsafe void newt_zenrara(int n, double* x_L, double* y_L, double* g_L, double* h_L, double* d_L, double* e_L, double* f, int* ind, int* iter, CEngine.F_PassValueDelegate passValue, CEngine ce)
	{
		if (ce.glo_kftype != 0)
		{
			int num = ce.glo_kftype;
			int num2 = ce.got[48];
			if (num2 == 0 || ce.igot[48] > 1)
			{
				int num4 = ce.igot[48];
				int num5 = ce.got[56];
				int num6 = ce.igot[56];
				ce.glo_kftype = 0;
				ce.got[48] = 1;
				ce.igot[48] = 100;
				ce.got[56] = 0;
				ce.igot[56] = 0;
				newt_killspread(n, x_L, y_L, g_L, h_L, d_L, e_L, f, ind, iter, passValue, ce);
				ce.glo_kftype = num;
				ce.got[48] = num2;
				ce.igot[48] = num4;
				ce.got[56] = num5;
				ce.igot[56] = num6;
				newt_killspread(n, x_L, y_L, g_L, h_L, d_L, e_L, f, ind, iter, passValue, ce);
			}
			else
			{
				newt_killspread(n, x_L, y_L, g_L, h_L, d_L, e_L, f, ind, iter, passValue, ce);
			}
		}
		else
		{
			newt_killspread(n, x_L, y_L, g_L, h_L, d_L, e_L, f, ind, iter, passValue, ce);
		}
	}

	internal static unsafe void svmult(int n, double* e_L, double* g_L, double* d_L)
	{
		int num = 1;
		if (1 <= n)
		{
			double* ptr = d_L;
			do
			{
				ptr[0] = 0.0;
				int num2 = 1;
				int num4 = default(int);
				int num5 = default(int);
				do
				{
					int num3 = num2;
					if (num > num3)
					{
						num3 = num;
					}
					num4 = num3;
					num3 = num2;
					if (num < num2)
					{
						num3 = num;
					}
					num5 = num3;
					ptr[0] = ptr[0] - e_L[(num4 - 1) * num4 / 2 + num5 - 1] * g_L[num2 - 1];
					num2++;
				}
				while (num2 <= n);
				num++;
				ptr += 1;
			}
			while (num <= n);
		}
	}

	internal static unsafe void ChsingNoDeterminant(int n, double* x_L, double* y_L, double* z_L, double eps, int* kbad, double* s_L)
	{
		double* x = x_L - 1;
		double* y = y_L - 1;
		double* z = z_L - 1;
		double* s = s_L - 1;
		*kbad = 0;
		int m = (n + 1) * n / 2;
		for (int i = 1; i <= m; i++)
		{
			y[i] = x[i];
		}
		for (int i = 1; i <= n; i++)
		{
			double diag = y[(i + 1) * i / 2];
			s[i] = diag;
			if (diag <= 0.0)
			{
				s[i] = 1.0;
			}
		}
		int g = n + 1;
		for (int k = 1; k <= n; k++, g--)
		{
			double f = y[1];
			if (f / s[k] < eps)
			{
				(*kbad)++;
				f = 0.0;
			}
			else
			{
				f = 1.0 / f;
			}
			int rowStart = 1;
			for (int j = 1; j <= n; j++)
			{
				rowStart = j + rowStart - 1;
				z[j] = y[rowStart];
			}
			int c = 1;
			int e = 0;
			if (f == 0.0)
			{
				for (int v = 1; v <= g - 1; v++)
				{
					z[v] = 0.0;
				}
				for (int i = g; i <= n; i++)
				{
					z[i] = Math.Sqrt(s[k] / s[i - g + 1]) * Math.Abs(z[i]);
				}
				for (int a = 2; a <= n; a++)
				{
					c++;
					for (int t = 2; t <= a; t++)
					{
						e++;
						c++;
						y[e] = 0.0;
						if (z[a] < eps && z[t] < eps)
						{
							y[e] = y[c];
						}
					}
				}
			}
			else
			{
				for (int a = 2; a <= n; a++)
				{
					c++;
					for (int t = 2; t <= a; t++)
					{
						e++;
						c++;
						y[e] = y[c] - z[t] * (z[a] * f);
					}
				}
			}
			for (int r = 2; r <= n; r++)
			{
				y[e + r - 1] = -(z[r] * f);
			}
			y[m] = -f;
		}
		for (int i = 1; i <= m; i++)
		{
			y[i] = -y[i];
		}
	}

	internal static unsafe double tr2(double* a_L, double* b_L, int n)
	{
		double num3 = default(double);
		double num5 = default(double);
		double num6 = 0.0;
		int num7 = 0;
		int num8 = 1;
		if (1 <= n)
		{
			double* ptr = default(double*);
			long num9 = default(long);
			int num10 = default(int);
			do
			{
				if (1 <= num8)
				{
					ptr = a_L + num7 - 1;
					num9 = (long)((byte*)b_L - (byte*)a_L);
					num10 = num8;
					num7 += num8;
					do
					{
						ptr += 1;
						num5 = *(double*)((byte*)ptr + num9) * ptr[0];
						num6 = num5 + num6;
						num10--;
					}
					while (num10 > 0);
				}
				num3 = num5 + num3;
				num8++;
			}
			while (num8 <= n);
		}
		return num6 + num6 - num3;
	}

	internal static unsafe void unhide(int* indobs_L, int* indob1_L, ref int nobsvm, int* nobsv1)
	{
		int num = 1;
		if (1 <= nobsvm)
		{
			int* ptr = indobs_L;
			long num2 = (long)((byte*)indob1_L - (byte*)indobs_L);
			do
			{
				ptr[0] = *(int*)((byte*)ptr + num2);
				num++;
				ptr += 1;
			}
			while (num <= nobsvm);
		}
		int num3 = nobsvm;
		nobsvm = *nobsv1;
		*nobsv1 = num3;
	}

	internal static double gfactfun(group_record G, CEngine ce)
	{
		if (ce.got[58] != 0)
		{
			return (double)(G.nsize - 1) / (double)(ce.glo_nstot - ce.glo_ngroup);
		}
		return (double)G.nsize / (double)ce.glo_nstot;
	}

	internal static unsafe double VgaussianNoMeanStructure(int n, double* s, int* nparams, double* diagonal, int needmo)
	{
		double num2 = 0.0;
		double* ptr2 = s;
		if (0 < n)
		{
			int num3 = 16;
			double* ptr3 = diagonal - 2;
			int num4 = n;
			do
			{
				double num5 = ptr2[0];
				num2 = Math.Log(num5) + num2;
				ptr3[(uint)num3 / 8u] = num5;
				ptr2 = (double*)((byte*)ptr2 + num3);
				num3 += 8;
				num4--;
			}
			while (num4 > 0);
		}
		if (needmo != 0)
		{
			nparams[0] = n - 1;
		}
		else
		{
			nparams[0] = n;
		}
		return ((double)n + num2) * 0.5;
	}

	internal static unsafe double VgaussianWithMeanstructure(int n, double* s, int* nparams, double* diagonal, int needmo)
	{
		if (needmo != 0)
		{
			return VgaussianLogLikelihood(n, s, nparams, diagonal, needmo);
		}
		return VgaussianNoMeanStructure(n, s, nparams, diagonal, 0);
	}

	internal static unsafe void VindependenceNoMeanStructure(int nobsvm, int* nparams, double* diagonal)
	{
		for (int i = 0; i < nobsvm; i++)
		{
			diagonal[i] = 0.0;
		}
		nparams[0] = 0;
	}

	internal static unsafe void VautoregressiveNoMeanStructure(int n, double* s, int* nparams, double* diagonal, double* dummy, CEngine ce)
	{
		double* ptr = s;
		if (0 < n)
		{
			int num3 = 16;
			double* ptr2 = diagonal - 2;
			int num4 = n;
			do
			{
				ptr2[(uint)num3 / 8u] = ptr[0];
				ptr = (double*)((byte*)ptr + num3);
				num3 += 8;
				num4--;
			}
			while (num4 > 0);
		}
		nparams[0] = n;
	}

	internal static unsafe void VuncorrelatedNoMeanStructure(int n, double* s, int* nparams, double* diagonal, double* dummy, CEngine ce)
	{
		double* ptr = s;
		if (0 < n)
		{
			int num3 = 16;
			double* ptr2 = diagonal - 2;
			int num4 = n;
			do
			{
				ptr2[(uint)num3 / 8u] = ptr[0];
				ptr = (double*)((byte*)ptr + num3);
				num3 += 8;
				num4--;
			}
			while (num4 > 0);
		}
		nparams[0] = n;
	}

	internal static unsafe void VzeroNoMeanStructure(int n, double* s, int* nparams, double* diagonal, double* dummy, CEngine ce)
	{
		for (int i = 0; i < n; i++)
		{
			diagonal[i] = 0.0;
		}
		nparams[0] = 0;
	}

	internal static unsafe model null_models(CEngine ce)
	{
		if (ce.got[60] != 0)
		{
			return null;
		}
		int num = 0;
		group_record group_record = ce.first_group;
		if (group_record != null)
		{
			do
			{
				int nobsvm = group_record.nobsvm;
				num = ((num > nobsvm) ? num : nobsvm);
				group_record = group_record.next;
			}
			while (group_record != null);
		}
		double* ptr = (double*)malloc((uint)(num * 8));
		double* ptr2 = (double*)malloc((uint)((num + 1) * num / 2 * 8));
		model result = default(model);
		switch (ce.glo_kftype)
		{
		case 0:
		{
			result = fit_null_model(0, ClassLibrary1.rr.xr("727_Independence model"), ptr, ptr2, ce);
			break;
		}
		case 2:
		{
			result = null_model(ClassLibrary1.rr.xr("727_Independence model"), &VuncorrelatedNoMeanStructure, ptr, ptr2, ce);
			null_model(ClassLibrary1.rr.xr("728_Zero model"), &VzeroNoMeanStructure, ptr, ptr2, ce);
			break;
		}
		case 3:
		{
			result = null_model(ClassLibrary1.rr.xr("727_Independence model"), &VautoregressiveNoMeanStructure, ptr, ptr2, ce);
			null_model(ClassLibrary1.rr.xr("728_Zero model"), &VzeroNoMeanStructure, ptr, ptr2, ce);
			break;
		}
		case 4:
		{
			result = null_model(ClassLibrary1.rr.xr("727_Independence model"), &VgaussianNullNoMeanStructure, ptr, ptr2, ce);
			null_model(ClassLibrary1.rr.xr("728_Zero model"), &VzeroNoMeanStructure, ptr, ptr2, ce);
			break;
		}
		case 6:
		case 5:
		{
			result = null_model(ClassLibrary1.rr.xr("727_Independence model"), &VgaussianNullWithMeanstructure, ptr, ptr2, ce);
			break;
		}
		case 1:
			break;
		}
		free(ptr2);
		free(ptr);
		return result;
	}

	internal static unsafe model saturate(string stringModelName, CEngine ce)
	{
		if (ce.got[60] != 0)
		{
			return null;
		}
		model model = model_create(stringModelName, ce);
		FitMakeAllPreCallsToAddin(model.AddinFitMeasures);
		group_record group_record = ce.first_group;
		if (group_record != null)
		{
			do
			{
				SetExportCurrentGroup(group_record, ce);
				fit_measures(model, group_record.weight, group_record.scov, group_record.scov, group_record.nobsvm, gfactfun(group_record, ce), ce);
				group_record = group_record.next;
			}
			while (group_record != null);
		}
		FitMakeAllPostCallsToAddin(model.AddinFitMeasures);
		model.f = 0.0;
		model.nparams = ce.glo_ndfm;
		model.ndf = 0;
		model.probability = -1.0;
		return model;
	}

	internal static int varconst(ZenraraVariable v)
	{
		if (v.sname()[0] != 37)
		{
			return 0;
		}
		return 1;
	}

	internal static unsafe void pathcov(XmlElement TableBodyNode, string groupname, int ith, int npath, int* ipathl_L, int* ipathr_L, int* ithp_L, int ncov, int* icovl_L, int* icovr_L, int* ithc_L, List<ZenraraVariable> vname_L, int longn, CEngine ce)
	{
		XmlOutputter xo = ce.xo;
		CXMLPackager3 packager = xo.packager;
		if (0 < npath)
		{
			int* ptr2 = ipathl_L;
			long num2 = (long)((byte*)ithp_L - (byte*)ipathl_L);
			long num3 = (long)((byte*)ipathr_L - (byte*)ipathl_L);
			int num4 = npath;
			do
			{
				if (ptr2[num2 / 4] == ith)
				{
					XmlElement xmlElement = packager.StartRow(TableBodyNode, "");
					packager.IPrint(xmlElement, ith, 0);
					ZenraraVariable zenraraVariable3 = vname_L[ptr2[0] - 1];
					ZenraraVariable zenraraVariable = vname_L[ptr2[num3 / 4] - 1];
					if (varconst(zenraraVariable) != 0)
					{
						pictur(xmlElement, 32, zenraraVariable3, zenraraVariable3, 3, longn, xo);
						switch (zenraraVariable3.role())
						{
						case 1:
						case 4:
							packager.SprintLeft(xmlElement, "Mean", 0);
							break;
						default:
							packager.SprintLeft(xmlElement, "Icept", 0);
							break;
						}
					}
					else
					{
						pictur(xmlElement, 32, zenraraVariable3, zenraraVariable, 1, longn, xo);
						packager.SprintLeft(xmlElement, "Regr", 0);
					}
					packager.SprintLeft(xmlElement, parnamString(ith, ce), 0);
					packager.SprintLeft(xmlElement, groupname, 0);
				}
				ptr2 += 1;
				num4--;
			}
			while (num4 > 0);
		}
		if (0 >= ncov)
		{
			return;
		}
		int* ptr3 = icovl_L;
		long num5 = (long)((byte*)ithc_L - (byte*)icovl_L);
		long num6 = (long)((byte*)icovr_L - (byte*)icovl_L);
		int num7 = ncov;
		do
		{
			if (ptr3[num5 / 4] == ith)
			{
				XmlElement xmlElement2 = packager.StartRow(TableBodyNode, "");
				packager.IPrint(xmlElement2, ith, 0);
				ZenraraVariable zenraraVariable4 = vname_L[ptr3[0] - 1];
				ZenraraVariable zenraraVariable5 = vname_L[ptr3[num6 / 4] - 1];
				if (ptr3[0] == ptr3[num6 / 4])
				{
					pictur(xmlElement2, 32, zenraraVariable4, zenraraVariable5, 3, longn, xo);
					packager.SprintLeft(xmlElement2, "Var", 0);
				}
				else
				{
					pictur(xmlElement2, 32, zenraraVariable4, zenraraVariable5, 2, longn, xo);
					packager.SprintLeft(xmlElement2, "Cov", 0);
				}
				packager.SprintLeft(xmlElement2, parnamString(ith, ce), 0);
				packager.SprintLeft(xmlElement2, groupname, 0);
			}
			ptr3 += 1;
			num7--;
		}
		while (num7 > 0);
	}

	internal static unsafe char* wcsstr(char* _Str, char* _SubStr)
	{
		return ayv(_Str, _SubStr);
	}

	internal static unsafe void istextEmptyCheck(char* s, XmlOutputter xo)
	{
		char* ptr = s;
		if (*s != 0)
		{
			do
			{
				ptr++;
			}
			while (*ptr != 0);
		}
		if (ptr - s != 0)
		{
			return;
		}
		throw new QError(1, ClassLibrary1.rr.xr("748_You must supply a non-empty string when you use this method."), xo);
	}

	internal static int ArgumentsPart1(int DollarCommandIndex, CEngine ce)
	{
		ce.Arguments0_KeepDollarCommandIndex = DollarCommandIndex;
		ce.Arguments0_KeepGot = ce.got[DollarCommandIndex];
		ce.Arguments0_KeepIgot = ce.igot[DollarCommandIndex];
		ce.Arguments0_KeepFgot = ce.fgot[DollarCommandIndex];
		ce.got[DollarCommandIndex] = 1;
		ce.igot[DollarCommandIndex] = 0;
		ce.fgot[DollarCommandIndex] = 0.0;
		return 0;
	}

	internal static void ArgumentsPart2(CEngine ce)
	{
		ce.got[ce.Arguments0_KeepDollarCommandIndex] = ce.Arguments0_KeepGot;
		ce.igot[ce.Arguments0_KeepDollarCommandIndex] = ce.Arguments0_KeepIgot;
		ce.fgot[ce.Arguments0_KeepDollarCommandIndex] = ce.Arguments0_KeepFgot;
	}

	internal static unsafe void alphan(int* itype, double* farg, char* x)
	{
		char* ptr = x;
		if (*x != 0)
		{
			do
			{
				ptr++;
			}
			while (*ptr != 0);
		}
		alphan_current_locale(x, farg, itype, (int)(ptr - x));
	}

	internal static unsafe void alphan2(int* key, double* farg, char* x3)
	{
		if (*x3 == 0)
		{
			key[0] = 0;
			farg[0] = 0.0;
			return;
		}
		char* ptr = x3;
		do
		{
			ptr++;
		}
		while (*ptr != 0);
		int num = (int)(ptr - x3) - 1;
		int num3;
		if (x3[num] == 63)
		{
			num3 = 1;
			x3[num] = '\0';
		}
		else
		{
			num3 = 0;
		}
		alphan(key, farg, x3);
		if (key[0] == 2 && num3 == 0)
		{
			key[0] = 3;
		}
	}

	internal static void aflag(CEngine ce)
	{
		if (ce.got[49] != 0 && ce.igot[49] != 1 && (ce.got[82] != 0 || ce.got[83] != 0))
		{
			ce.got[82] = 0;
			ce.got[83] = 0;
			ce.xo.GlobalNote(ClassLibrary1.rr.xr("11391_Bootstrap confidence intervals are not reported because you specified a bootfactor value greater than 1."), 0);
		}
		if (ce.glo_kftype != 6)
		{
			return;
		}
		if (ce.got[42] != 0)
		{
			ce.got[42] = 0;
			ce.xo.GlobalNote(ClassLibrary1.rr.xr("744_You requested bootstrap sampling, but Zenrara does not allow bootstrapping together with WLS estimation."), 0);
		}
	}

	internal static int ArgumentInteger(int DollarCommandIndex, int x, CEngine ce)
	{
		int num = ArgumentsPart1(DollarCommandIndex, ce);
		if (num == 0)
		{
			ce.igot[DollarCommandIndex] = x;
			ce.fgot[DollarCommandIndex] = x;
		}
		return num;
	}

	internal static int ArgumentPositiveInteger(int DollarCommandIndex, int x, CEngine ce)
	{
		int num = ArgumentInteger(DollarCommandIndex, x, ce);
		if (num < 1)
		{
			num = ((x > 0) ? num : 1);
		}
		ArgumentError(DollarCommandIndex, num, ClassLibrary1.rr.xr("746_Argument must be positive."), ce);
		return num;
	}

	internal static int ArgumentNonNegativeInteger(int DollarCommandIndex, int x, CEngine ce)
	{
		int num = ArgumentInteger(DollarCommandIndex, x, ce);
		if (num < 1)
		{
			num = ((x >= 0) ? num : 1);
		}
		ArgumentError(DollarCommandIndex, num, ClassLibrary1.rr.xr("747_Argument must be non-negative."), ce);
		return num;
	}

	internal static int ArgumentDouble(int DollarCommandIndex, double x, CEngine ce)
	{
		int num = ArgumentsPart1(DollarCommandIndex, ce);
		if (num == 0)
		{
			ce.igot[DollarCommandIndex] = (int)x;
			ce.fgot[DollarCommandIndex] = x;
		}
		return num;
	}

	internal static int ArgumentString(int DollarCommandIndex, CEngine ce)
	{
		return ArgumentsPart1(DollarCommandIndex, ce);
	}

	internal static void newgroup(CEngine ce)
	{
		ce.glo_ngroup++;
		if (ce.first_group == null)
		{
			group_record newGroup = new group_record();
			ce.first_group = newGroup;
			ce.parse1_this_group = newGroup;
		}
		else
		{
			ce.parse1_this_group.next = new group_record();
			ce.parse1_this_group = ce.parse1_this_group.next;
		}
		ce.parse1_this_group.next = null;
		ce.parse1_this_group.index = ce.glo_ngroup - 1;
		ce.parse1_nv = 0;
		ce.parse1_npath = 0;
		ce.parse1_ncov = 0;
		ce.parse1_nsamp = 0;
		ce.parse1_nobs = 0;
		ce.parse1_n_observedvariables = 0;
		ce.parse1_n_unobservedvariables = 0;
		ce.glo_gotac = 0;
		string text = (ce.parse1_this_group.name = ClassLibrary1.su.Macro(ClassLibrary1.rr.xr("123_Group Number %1"), ce.glo_ngroup));
		ce.xo.Xml_NewGroupNode(text, text);
		initgr(ce);
	}

	internal static unsafe void conden(char* x, char* y, char* SpecialCh)
	{
		int num = 0;
		char* ptr = y;
		if (*y != 0)
		{
			do
			{
				ptr++;
			}
			while (*ptr != 0);
		}
		int num2 = (int)(ptr - y);
		int num3 = 0;
		if (num3 < num2)
		{
			do
			{
				if (wcschr(SpecialCh, y[num3]) != null && num > 0)
				{
					for (char* ptr2 = x + num - 1; *ptr2 == 32; ptr2--)
					{
						num--;
						if (num <= 0)
						{
							break;
						}
					}
				}
				if (y[num3] != 32 || (num > 0 && wcschr(SpecialCh, x[num - 1]) == null))
				{
					x[num] = y[num3];
					num++;
				}
				num3++;
			}
			while (num3 < num2);
			if (num > 0)
			{
				for (char* ptr3 = x + num - 1; *ptr3 == 32; ptr3--)
				{
					num--;
					if (num <= 0)
					{
						break;
					}
				}
			}
		}
		x[num] = '\0';
	}

	internal static unsafe int validVariableName(char* variableName, XmlOutputter xo)
	{
		AnyWidthString anyWidthString = new AnyWidthString(variableName, xo);
		try
		{
			return spssValidateVarname(anyWidthString.multi());
		}
		finally
		{
			anyWidthString.Dispose();
		}
	}

	internal static unsafe void getVariableNameIfValid(char* variableName, XmlOutputter xo)
	{
		switch (validVariableName(variableName, xo) - 1)
		{
		case 0:
			throw new QError(2, su.Macro(ClassLibrary1.rr.xr("11349_The variable name '%1' is invalid because it begins with '#'."), uu.StringConvert(variableName)), 856, xo);
		case 1:
			throw new QError(2, su.Macro(ClassLibrary1.rr.xr("11350_The variable name '%1' is invalid because it begins with '$'."), uu.StringConvert(variableName)), 856, xo);
		case 2:
			throw new QError(2, su.Macro(ClassLibrary1.rr.xr("11351_The variable name '%1' is invalid because it is too long."), uu.StringConvert(variableName)), 856, xo);
		case 3:
			throw new QError(2, su.Macro(ClassLibrary1.rr.xr("11352_The variable name '%1' is invalid because it contains an invalid character."), uu.StringConvert(variableName)), 856, xo);
		case 4:
			throw new QError(2, su.Macro(ClassLibrary1.rr.xr("11353_The variable name '%1' is invalid because it is an SPSS reserved word."), uu.StringConvert(variableName)), 856, xo);
		case 5:
			throw new QError(2, su.Macro(ClassLibrary1.rr.xr("11354_The variable name '%1' is invalid because it begins with an invalid character."), uu.StringConvert(variableName)), 856, xo);
		default:
		{
			char* ptr = variableName;
			if (*variableName != 0)
			{
				do
				{
					ptr++;
				}
				while (*ptr != 0);
			}
			if (ptr - variableName == 0)
			{
				throw new QError(1, ClassLibrary1.rr.xr("749_An empty string cannot be used as a variable name."), xo);
			}
			break;
		}
		}
	}

	internal static group_record findothergroup(string sGroupName, CEngine ce)
	{
		for (group_record group_record = ce.first_group; group_record != null; group_record = group_record.next)
		{
			if (group_record != ce.parse1_this_group && string.Equals(group_record.name, sGroupName, StringComparison.OrdinalIgnoreCase))
			{
				return group_record;
			}
		}
		return null;
	}
}
