/*
 * Converts a date/time format pattern written with .NET-style letters into another format syntax,
 * scanning the pattern once with a four-state machine. A run of one repeated specifier letter (d,
 * f, F, g, h, H, m, M, s, t, y) is counted and handed to TransformSpecifier, which calls the
 * abstract hook for that letter with the run length. All other text, quoted or unquoted, is
 * gathered as a suffix and passed through TransformText. The result also reports whether any time
 * specifier appeared. Backslash escapes and the characters K, z and % throw exceptions, so
 * subclasses only need to handle the supported letters and plain text.
 */
using System;

namespace Infragistics.Reveal.Core.Utils
{
    /// <summary>
    /// The converted pattern, plus whether it contains any time specifier (f, F, h, H, m, s or t),
    /// so callers can tell date-only formats apart.
    /// </summary>
    public readonly struct TransformResult
    {
        public readonly string TransformedFormat;
        public readonly bool HasTimePart;

        internal TransformResult( string transformedFormatParam, bool hasTimePartParam )
        {
            this.TransformedFormat = transformedFormatParam;
            this.HasTimePart = hasTimePartParam;
        }
    }

    /// <summary>
    /// Pairs the text produced for one run of a specifier with whether that run counts as a date or
    /// a time part.
    /// </summary>
    internal struct TransformSpecifierResult
    {
        internal readonly string TransformedSpecifier;
        internal readonly SpecifierType SpecifierType;

        internal TransformSpecifierResult( string transformedSpecifierParam, Utils.SpecifierType specifierTypeParam )
        {
            this.TransformedSpecifier = transformedSpecifierParam;
            this.SpecifierType = specifierTypeParam;
        }
    }

    /// <summary>
    /// Each Get…Specifier hook receives the run length, for example 4 for "yyyy" or 1 for "M", and
    /// returns the target syntax for it.
    /// </summary>
    public abstract class DateFormatTransformer
    {
        /// <summary>
        /// The states mean: between tokens; inside a run of one specifier letter; collecting
        /// unquoted literal text; and inside a quoted literal.
        /// </summary>
        private const int NOT_TRANSLATING_DATA = 0;
        private const int TRANSLATING_DATE_RELATED_SPECIFIER = 1;
        private const int SUFFIX_DETECTION_POSSIBLE = 2;
        private const int TRANSLATING_SUFFIX = 3;

        /// <summary>
        /// Receives literal text without its surrounding quotes; an empty quoted string such as ''
        /// calls it with "".
        /// </summary>
        protected abstract string TransformText( String text );

        protected abstract string GetYearSpecifier( int length );

        protected abstract string GetAmPmSpecifier( int length );

        protected abstract String GetSecondSpecifier( int length );

        protected abstract String GetMonthSpecifier( int length );

        protected abstract String GetMinuteSpecifier( int length );

        protected abstract String Get24HourClockSpecifier( int length );

        protected abstract String Get12HourClockSpecifier( int length );

        protected abstract String GetPeriodSpecifier( int length );

        protected abstract String GetFractionalSecondsSpecifier( int length );

        protected abstract String GetFractionalSecondsSpecifierWithTrailingZeroes( int length );

        protected abstract String GetDaySpecifier( int length );

        /// <summary>
        /// Collects each finished token's output into _transformedFormat, and every pending run or
        /// suffix is flushed when the next token starts or at the end.
        /// </summary>
        public TransformResult Transform( string pattern )
        {
            string _transformedFormat = "";
            int _state = NOT_TRANSLATING_DATA;
            char _specifier = '\0';
            int _length = 0;
            char _quote = '\0';
            string _suffix = null;
            bool _hasTimePart = false;

            for ( int charIndex = 0, charCount = pattern.Length;
                  charIndex < charCount; charIndex++ )
            {
                char _currChar = NativeStringUtility.CharAt( pattern, charIndex );

                // This check comes before the state check, so a backslash throws even inside a
                // quoted literal.
                if ( _currChar == '\\' )
                {
                    throw new Exception( "Escape character '\\' is not supported. Use a string delimited by single or double quotes instead." );
                }

                // Inside quotes, every character up to the matching quote is literal, including
                // specifier letters and the other quote kind; the closing quote emits the text and
                // returns to the between-tokens state.
                if ( _state == TRANSLATING_SUFFIX )
                {
                    if ( _currChar == _quote )
                    {
                        _transformedFormat += TransformText( _suffix );
                        _state = NOT_TRANSLATING_DATA;
                    }
                    else
                    {
                        _suffix += _currChar;
                    }
                }
                else
                {
                    switch ( _currChar )
                    {
                        case 'd':
                        case 'F':
                        case 'f':
                        case 'g':
                        case 'h':
                        case 'H':
                        case 'm':
                        case 'M':
                        case 's':
                        case 't':
                        case 'y':
                            // The start of a new run: text gathered unquoted before it is emitted
                            // first, because it ended at this letter.
                            if ( _state == NOT_TRANSLATING_DATA || _state == SUFFIX_DETECTION_POSSIBLE )
                            {
                                if ( _state == SUFFIX_DETECTION_POSSIBLE )
                                {
                                    // The suffix is everything up until
                                    // the current specifier
                                    _transformedFormat += TransformText( _suffix );
                                }

                                // Starting a date-related consecutive series
                                _specifier = _currChar;
                                _length = 1;
                                _state = TRANSLATING_DATE_RELATED_SPECIFIER;
                            }
                            else if ( _state == TRANSLATING_DATE_RELATED_SPECIFIER )
                            {
                                // Continuing with date-related consecutive series
                                if ( _specifier == _currChar )
                                {
                                    // Continuing a series which contains
                                    // consecutive identical specifiers
                                    ++_length;
                                }
                                else
                                {
                                    // The series is contains two different specifiers, e.g. "ddd" and "ss"
                                    // Transform the previous specifier and start a new series
                                    TransformSpecifierResult result = TransformSpecifier( _specifier, _length );
                                    // One time run is enough to set the flag; date runs never
                                    // clear it.
                                    if ( result.SpecifierType == SpecifierType.Time )
                                    {
                                        _hasTimePart = true;
                                    }
                                    _transformedFormat += result.TransformedSpecifier;
                                    _specifier = _currChar;
                                    _length = 1;
                                }
                            }
                            break;
                        default:
                            // Series of date-related specifiers finished
                            if ( _state == TRANSLATING_DATE_RELATED_SPECIFIER )
                            {
                                // Any character that is not a specifier ends the pending run, and
                                // its output is emitted before the quote or the literal text that
                                // follows.
                                TransformSpecifierResult result = TransformSpecifier( _specifier, _length );
                                if ( result.SpecifierType == SpecifierType.Time )
                                {
                                    _hasTimePart = true;
                                }
                                _transformedFormat += result.TransformedSpecifier;
                            }

                            // An opening quote closes unquoted text gathered so far; a run that
                            // was in progress has already been emitted just above.
                            if ( _currChar == '\'' || _currChar == '"' )
                            {
                                // Starting quoted suffix
                                if ( _state == SUFFIX_DETECTION_POSSIBLE )
                                {
                                    _transformedFormat += TransformText( _suffix );
                                }
                                _state = TRANSLATING_SUFFIX;
                                _quote = _currChar;
                                _suffix = "";
                            }
                            else
                            {
                                switch ( _currChar )
                                {
                                    // These characters throw only outside quotes; inside quotes
                                    // they are kept as literal text.
                                    case 'K':
                                    case 'z':
                                    case '%':
                                        throw new Exception( "Unsupported in format string: " + _currChar );
                                    default:
                                        // Starts unquoted literal text after a run or between
                                        // tokens, or adds to it. Tracing "dd/MM": the '/' emits
                                        // GetDaySpecifier(2) and starts the suffix "/"; the first
                                        // 'M' emits TransformText("/"); the end of the pattern
                                        // emits GetMonthSpecifier(2), and HasTimePart stays false.
                                        if ( _state == NOT_TRANSLATING_DATA ||
                                            _state == TRANSLATING_DATE_RELATED_SPECIFIER )
                                        {
                                            // Non-quoted suffix detection can start here
                                            _state = SUFFIX_DETECTION_POSSIBLE;
                                            _suffix = _currChar + "";
                                        }
                                        else
                                        {
                                            _suffix += _currChar;
                                        }
                                        break;
                                }
                            }
                            break;
                    }
                }
            } // for

            // Whatever is still open when the pattern ends is flushed here; a quote that is never
            // closed still has its text emitted through TransformText and raises no error.
            if ( _state == TRANSLATING_DATE_RELATED_SPECIFIER )
            {
                // The format ended with a series of date-related specifiers
                TransformSpecifierResult result = TransformSpecifier( _specifier, _length );
                if ( result.SpecifierType == SpecifierType.Time )
                {
                    _hasTimePart = true;
                }
                _transformedFormat += result.TransformedSpecifier;
            }
            else if ( _state == SUFFIX_DETECTION_POSSIBLE )
            {
                // The format ended with a non-quoted suffix
                _transformedFormat += TransformText( _suffix );
            }
            else if ( _state == TRANSLATING_SUFFIX )
            {
                // The format either ended with a quoted suffix
                // or a text in single or double quotes
                _transformedFormat += TransformText( _suffix );
            }

            // The format may have ended with a suffix or another
            // not process-able text

            return new TransformResult( _transformedFormat, _hasTimePart );
        }

        /// <summary>
        /// Maps each letter to its hook and its category; 'g' counts as a date part and 't' as a
        /// time part. Transform only passes the eleven letters handled here, so the default case is
        /// reached only if the two lists fall out of step.
        /// </summary>
        private TransformSpecifierResult TransformSpecifier( char specifier, int length )
        {
            switch ( specifier )
            {
                case 'd':
                    return new TransformSpecifierResult( GetDaySpecifier( length ), SpecifierType.Date );
                case 'f':
                    return new TransformSpecifierResult( GetFractionalSecondsSpecifierWithTrailingZeroes( length ), SpecifierType.Time );
                case 'F':
                    return new TransformSpecifierResult( GetFractionalSecondsSpecifier( length ), SpecifierType.Time );
                case 'g':
                    return new TransformSpecifierResult( GetPeriodSpecifier( length ), SpecifierType.Date );
                case 'h':
                    return new TransformSpecifierResult( Get12HourClockSpecifier( length ), SpecifierType.Time );
                case 'H':
                    return new TransformSpecifierResult( Get24HourClockSpecifier( length ), SpecifierType.Time );
                case 'm':
                    return new TransformSpecifierResult( GetMinuteSpecifier( length ), SpecifierType.Time );
                case 'M':
                    return new TransformSpecifierResult( GetMonthSpecifier( length ), SpecifierType.Date );
                case 's':
                    return new TransformSpecifierResult( GetSecondSpecifier( length ), SpecifierType.Time );
                case 't':
                    return new TransformSpecifierResult( GetAmPmSpecifier( length ), SpecifierType.Time );
                case 'y':
                    return new TransformSpecifierResult( GetYearSpecifier( length ), SpecifierType.Date );
                default:
                    throw new Exception( "Unsupported specifier: " + specifier );
            }
        }
    }
}
