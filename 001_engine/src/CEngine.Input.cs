using System;
using System.Collections.Generic;

// The input of a model: the observed variables and data of each group, its structure lines,
// and the models with their constraints. SaveBaselineModel (FinishInput, covin) turns it into the
// group records.
public partial class CEngine
{
    // One term of a structure line: a path left <--- right, or a covariance left <--> right.
    // par is the parameter text as alphan2 reads it, or null.
    internal class StructureTerm
    {
        public string left, right, par;
    }

    /// <summary>
    /// One per group, found by parse1_this_group.index. The input methods only append to it or
    /// replace parts of it.
    /// </summary>
    internal class GroupInput
    {
        public List<string> InputNames = new List<string>();
        public int Form;                         // the data form announced last: got[] index 3..7
        public List<double[]> CovRows = new List<double[]>();
        public bool Correlations;
        public double[] Means, Sds;
        public List<double[]> Cases = new List<double[]>();
        public List<StructureTerm> Paths = new List<StructureTerm>();
        public List<StructureTerm> Covs = new List<StructureTerm>();
        public int[] DataColumn;                 // data column of each row of scov after "%"
    }

    internal class PendingConstraint
    {
        public model m;
        public string left, right;
    }

    internal List<GroupInput> GroupInputs = new List<GroupInput>();
    internal List<PendingConstraint> PendingConstraints = new List<PendingConstraint>();
    internal Dictionary<int, double> StartValues = new Dictionary<int, double>();

    internal GroupInput CurrentInput()
    {
        // The current group must already have its GroupInput at this index. Otherwise the indexer
        // throws an ArgumentOutOfRangeException, which the QError handlers of the callers do not
        // catch.
        return GroupInputs[parse1_this_group.index];
    }

    // Names the observed variables of the current group, in data order.
    public unsafe int zz_InputvariablesW(string names)
    {
        try {
            fixed (char* p = names) Module1.istextEmptyCheck(p, xo);
            GroupInput gi = CurrentInput();
            // Names may be separated by blanks, commas or tabs, and a run of separators counts
            // once. Calls append, so names can come over several calls. Duplicates are not checked
            // here.
            string[] list = names.Split(new[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string name in list) {
                fixed (char* p = name) Module1.getVariableNameIfValid(p, xo);
            }
            gi.InputNames.AddRange(list);   // only when every name is valid
            parse1_nobs = gi.InputNames.Count;
            return 0;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    // One line of numbers for the current group, read as the data form announced last.
    public unsafe int zz_DataW(string line)
    {
        try {
            GroupInput gi = CurrentInput();
            // An announcement is used up by the next data line and then holds until another is
            // made. When several are pending, the highest index wins: got[3] and got[5] both set
            // gives Form 5.
            for (int k = 3; k <= 7; k++) {
                if (0 != got[k]) {
                    gi.Form = k;
                    got[k] = 0;
                }
            }
            if (0 == gi.Form)
                throw new QError(1, ClassLibrary1.rr.xr("11500_Announce the form of the data (Covariances, Correlations, Means, Standarddeviations or Rawdata) before the data."), xo);

            // If the line has any comma, it is split on commas only and empty fields are kept, so
            // "1,,3" has three fields with a missing middle one. Otherwise blanks and tabs
            // separate, and a missing value must be written ".".
            string[] fields = line.IndexOf(',') >= 0 ? line.Split(',') : line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            int nin = gi.InputNames.Count;
            // Covariance and correlation rows are lower-triangular: the r-th row has r values, so
            // with 4 variables the rows have 1, 2, 3 and 4 values. Other forms need one value per
            // variable. The want > nin test rejects a fifth matrix row.
            int want = (gi.Form == 3 || gi.Form == 4) ? gi.CovRows.Count + 1 : nin;
            if (fields.Length != want || want > nin)
                throw new QError(1, ClassLibrary1.su.Macro(ClassLibrary1.rr.xr("11501_This data line must have %1 values, but it has %2."), want, fields.Length), xo);

            double[] values = new double[fields.Length];
            for (int i = 0; i < fields.Length; i++) {
                string f = fields[i].Trim();
                if (f.Length == 0 || f == ".") {
                    // A nonzero got[60] is the Missing method. Any other form or method rejects an
                    // empty field or ".".
                    if (gi.Form != 7 || 0 == got[60])
                        throw new QError(1, ClassLibrary1.rr.xr("11502_A missing value is allowed only in raw data, with the Missing method."), xo);
                    values[i] = Module1.dbGetZenraraMissingValue();
                    continue;
                }
                int key;
                double x;
                fixed (char* p = f) Module1.alphan(&key, &x, p);
                // alphan reports a number with key 2. Anything else, such as a name, is rejected.
                if (2 != key)
                    throw new QError(1, ClassLibrary1.su.Macro(ClassLibrary1.rr.xr("11503_'%1' is not a number."), f), xo);
                values[i] = x;
            }

            switch (gi.Form) {
                case 3:
                case 4:
                    // The last row decides. If Covariances and Correlations rows are mixed, the
                    // kind of the last row is kept.
                    gi.Correlations = (gi.Form == 4);
                    gi.CovRows.Add(values);
                    break;
                case 5:
                    // A later Means or Standarddeviations line replaces the earlier one.
                    gi.Means = values;
                    break;
                case 6:
                    gi.Sds = values;
                    break;
                default:
                    gi.Cases.Add(values);
                    break;
            }
            return 0;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    // One structure line of the current group: "y = x1 + (b1) x2 + (1) e1", "a <> b (c)" or "a (v)".
    public unsafe int zz_StructureW(string line)
    {
        try {
            // new string(char*) stops at the first '\0', so conden has to terminate its result
            // inside this buffer of twice the line length plus two.
            char* condensed = stackalloc char[2 * line.Length + 2];
            fixed (char* raw = line) {
                Module1.istextEmptyCheck(raw, xo);
                fixed (char* special = "=+()<>,") Module1.conden(condensed, raw, special);
            }
            string s = new string(condensed);
            GroupInput gi = CurrentInput();
            string par;
            string name;
            // Terms are collected first and added only after the whole line has been read, so a
            // bad term leaves the group unchanged. to stays Covs for "<>" lines and
            // single-variable lines.
            List<StructureTerm> terms = new List<StructureTerm>(), to = gi.Covs;   // applied when the whole line is read

            // A covariance takes its parameter from the right side only. A parenthesis on the left
            // side fails the name check.
            int arrow = s.IndexOf("<>", StringComparison.Ordinal);
            if (arrow >= 0) {
                string left = s.Substring(0, arrow);
                string right = StructureVariable(s.Substring(arrow + 2), out par);
                terms.Add(new StructureTerm { left = StructureName(left), right = StructureName(right), par = par });
            } else if (s.IndexOf('=') >= 0) {
                int eq = s.IndexOf('=');
                string left = StructureName(s.Substring(0, eq));
                to = gi.Paths;
                // A term with only a parameter, such as "(1)", becomes a path from the constant
                // "%". A term with neither a name nor a parameter is a syntax error. For example,
                // "y=(a)+(b1)x" gives y<---% with a and y<---x with b1.
                foreach (string term in s.Substring(eq + 1).Split('+')) {
                    name = StructureVariable(term, out par);
                    if (name.Length == 0) {
                        if (null == par) StructureSyntax(line);
                        name = "%";
                    } else {
                        name = StructureName(name);
                    }
                    terms.Add(new StructureTerm { left = left, right = name, par = par });
                }
            } else {
                // A lone variable with a parameter, "a (v)", is stored as the covariance of a with
                // itself. Without a parameter it is a syntax error.
                name = StructureName(StructureVariable(s, out par));
                if (null == par) StructureSyntax(line);
                terms.Add(new StructureTerm { left = name, right = name, par = par });
            }
            foreach (StructureTerm t in terms) {
                StructureAdd(t.left);
                StructureAdd(t.right);
                to.Add(t);
                if (to == gi.Paths) ++parse1_npath; else ++parse1_ncov;
            }
            // nv is copied after the adds so that the group record counts the new variables.
            parse1_this_group.nv = parse1_nv;
            return 0;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    // "(p)name", "name(p)", "(p)" or "name": the variable name, and the parameter text in par.
    private string StructureVariable(string term, out string par)
    {
        par = null;
        int open = term.IndexOf('(');
        if (open < 0) return term;
        // Only the first "(" and the ")" after it count, and the text on both sides of them is
        // joined. "(b1)x2" gives "x2" with par "b1". "()" gives an empty par that is not null.
        int close = term.IndexOf(')', open);
        if (close < 0) StructureSyntax(term);
        par = term.Substring(open + 1, close - open - 1);
        return (term.Substring(0, open) + term.Substring(close + 1)).Trim();
    }

    /// <summary>
    /// Always throws. Callers rely on it never returning: the Substring below would fail with close
    /// at -1.
    /// </summary>
    private void StructureSyntax(string line)
    {
        throw new QError(1, ClassLibrary1.su.Macro(ClassLibrary1.rr.xr("11504_The structure line '%1' cannot be read."), line), xo);
    }

    // Checks a variable name.
    private unsafe string StructureName(string name)
    {
        name = name.Trim();
        fixed (char* p = name) Module1.getVariableNameIfValid(p, xo);
        return name;
    }

    // Adds a variable of a structure line ("%" is the constant) to the group's variables when it is new.
    private void StructureAdd(string name)
    {
        // A VariableIndex result of 0 is taken as not found. "%" is never added as a variable.
        if (name != "%" && 0 == Module1.VariableIndex(name, parse1_this_group.VariableVector)) {
            ZenraraVariable v = new ZenraraVariable();
            v.setName(name);
            parse1_this_group.VariableVector.Add(v);
            ++parse1_nv;
        }
    }

    // Names a model (models are fitted in the order they were first named) and adds one
    // constraint to it: "label = label" or "label = number".
    public unsafe int zz_ModelW(string modelName, string constraint)
    {
        try {
            fixed (char* p = modelName) Module1.istextEmptyCheck(p, xo);
            // The model is found or created even when the constraint is empty, so naming a model
            // alone fixes its place in the fitting order.
            model m = Module1.model_find_or_create(modelName, this);
            if (!string.IsNullOrEmpty(constraint)) {
                // trim_blanks_around_equals edits a '\0'-terminated buffer in place, so the
                // constraint is copied into one.
                char* s = stackalloc char[constraint.Length + 1];
                for (int i = 0; i < constraint.Length; i++) s[i] = constraint[i];
                s[constraint.Length] = '\0';
                Module1.trim_blanks_around_equals(s);
                string c = new string(s);
                int eq = c.IndexOf('=');
                // Only the first "=" splits the constraint, and it needs text on both sides. eq <=
                // 0 also catches a constraint with no "=". Labels are kept as text and are not
                // looked up here.
                if (eq <= 0 || eq == c.Length - 1)
                    throw new QError(1, ClassLibrary1.su.Macro(ClassLibrary1.rr.xr("11505_The constraint '%1' cannot be read."), constraint), xo);
                PendingConstraints.Add(new PendingConstraint { m = m, left = c.Substring(0, eq), right = c.Substring(eq + 1) });
            }
            return 0;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }
}
