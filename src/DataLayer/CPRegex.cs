/*
 * Wraps .NET Regex so replacement callbacks see each match as a CPRegexMatch whose Groups hold
 * plain CPRegexGroup values. Replace builds one wrapper per match and uses the evaluator's
 * returned string as that match's replacement.
 */
using System;
using System.Text.RegularExpressions;

namespace Infragistics
{
    public class CPRegex
    {
        private readonly Regex regex;

        public CPRegex(string pattern)
        {
            regex = new Regex(pattern);
        }

        public string Replace(string input, Func<CPRegexMatch, string> evaluator)
        {
            return regex.Replace(input, match => evaluator(new CPRegexMatch(match)));
        }
    }

    public class CPRegexMatch
    {
        public CPRegexMatch(Match match)
        {
            Groups = new CPList();
            // Group 0 is the whole match, followed by the capture groups. A group that did not
            // take part adds an empty string. For pattern (\w+)@ on "ab@", Groups holds "ab@" and
            // then "ab".
            foreach (Group group in match.Groups)
            {
                Groups.Add(new CPRegexGroup(group.Value));
            }
        }

        public CPList Groups { get; private set; }
    }

    public class CPRegexGroup
    {
        public CPRegexGroup(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
