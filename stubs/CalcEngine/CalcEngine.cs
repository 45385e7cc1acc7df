// Stand-in for the unavailable CalcEngine library, written from this repo's callers. Parsing and
// evaluation are handed on to NCalc.

using System;
using System.Collections.Generic;
using System.Globalization;

namespace CalcEngine
{
    /// <summary>
    /// Parses formulas such as "sin(X)*2" over named variables.
    /// </summary>
    public class CalcEngine
    {
        Dictionary<string, object> variables = new Dictionary<string, object>();

        /// <summary>
        /// Variables the formulas may name. Expressions read the current values each time they
        /// are evaluated.
        /// </summary>
        public Dictionary<string, object> Variables
        {
            get { return variables; }
        }

        /// <summary>
        /// Parses the formula; a malformed one throws here.
        /// </summary>
        public Expression Parse(string expression)
        {
            var parsed = new NCalc.Expression(expression, CultureInfo.InvariantCulture);
            parsed.Options = NCalc.ExpressionOptions.IgnoreCaseAtBuiltInFunctions;
            if (parsed.HasErrors())
                throw new ArgumentException("Cannot parse \"" + expression + "\": " + parsed.Error.Message, parsed.Error);
            return new Expression(parsed, variables);
        }
    }

    /// <summary>
    /// A parsed formula bound to its engine's variables.
    /// </summary>
    public class Expression
    {
        NCalc.Expression parsed;
        Dictionary<string, object> variables;

        internal Expression(NCalc.Expression parsed, Dictionary<string, object> variables)
        {
            this.parsed = parsed;
            this.variables = variables;
        }

        /// <summary>
        /// Evaluates with the variables' current values; the result is always a boxed double.
        /// </summary>
        public object Evaluate()
        {
            parsed.Parameters.Clear();
            foreach (var variable in variables)
                parsed.Parameters[variable.Key] = variable.Value;
            return Convert.ToDouble(parsed.Evaluate(), CultureInfo.InvariantCulture);
        }
    }
}
