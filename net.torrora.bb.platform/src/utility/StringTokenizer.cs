using System;
using System.Collections;

namespace net.torrora.bb.platform.utility {
    /// <summary>
    /// A tokenizer over a string that also serves as an IEnumerator, where reading Current consumes
    /// a token.
    /// </summary>
    public class StringTokenizer : IEnumerator {
        private static String WHITESPACE = " \t\n\r\f"; /* \s ==  [ \t\n\x0B\f\r] */

        /// <summary>
        /// Shared buffer used only to turn the single-char constructor argument into a string.
        /// </summary>
        private char[] oneChar = new char[] { ' ' };
        /**
         * Set maxDelimChar to the highest char in the delimiter set.
         */
        private void setMaxDelimChar() {
            if (delimiters == null) {
                maxDelimChar = '\0';
                return;
            }

            var m = '\0';
            for (int i = 0; i < delimiters.Length; i++) {
                char c = delimiters[i];
                if (m < c)
                    m = c;
            }
            maxDelimChar = m;
        }
        /// <summary>
        /// newPosition is -1 when no lookahead from hasMoreTokens is cached.
        /// </summary>
        private int currentPosition;
        private int newPosition;
        private int maxPosition;
        private String str;
        private String delimiters;
        private bool retDelims;
        private bool delimsChanged; // records if any changes were made to the delimiters
                                    // since the last call to hasMoreElements or nextElement

        private char maxDelimChar; // character with the highest value in the set delimiters

        /**
         * Constructs a string tokenizer for the specified string. The
         * characters in the <code>delim</code> argument are the delimiters
         * for separating tokens. If the <code>returnDelims</code> flag is
         * <code>true</code>, then the delimiter characters are also returned
         * as tokens. Each delimiter is returned as a string of length one.
         * If the flag is <code>false</code>, the delimiter characters are
         * skipped and only tokens are returned. The {@link #hasMoreTokens()}
         * and {@link #nextToken()} methods can be used to iterate through
         * the tokens.
         *
         * @      aStr          a string to be parsed.
         * @param   delim          the delimiters.
         * @param   returnDelims   flag indicating whether to return the
         *                      delimiters as tokens.
         */
        public StringTokenizer(String aStr, String delim, bool returnDelims) {
            initializer(aStr, delim, returnDelims);
        }

        /**
         * Constructs a string tokenizer for the specified string. The
         * characters in the <code>delim</code> argument are the delimiters
         * for separating tokens. Delimiter characters themselves will not
         * be treated as tokens.
         *
         * @      aStr       a string to be parsed.
         * @param   delim       the delimiters.
         */
        public StringTokenizer(String aStr, char delim) {
            oneChar[0] = delim;
            initializer(aStr, new String(oneChar), false);
        }

        /**
         * Constructs a string tokenizer for the specified string. The
         * characters in the <code>delim</code> argument are the delimiters
         * for separating tokens. Delimiter characters themselves will not
         * be treated as tokens.
         *
         * @      aStr       a string to be parsed.
         * @param   delim       the delimiters.
         */
        public StringTokenizer(String aStr, String delim) {
            initializer(aStr, delim, false);
        }

        /**
         * Constructs a string tokenizer for the specified string. The
         * tokenizer uses the default delimiter set, which is
         * <code>"&t;\n\r\f"</code>: the space character,
         * the tab character, the newline character, the carriage-return character,
         * CR, and the formfeed character, FORMFEED.
         *
         * @      aStr   a string to be parsed.
         */
        public StringTokenizer(String aStr) {
            initializer(aStr, WHITESPACE, false);
        }

        /*
         * Resets this tokenizer to it's initial state.
         */
        public void Reset() {
            // Rewinds to position 0 with the current delimiters, which may be a set installed by
            // nextToken(String).
            initializer(str, delimiters, retDelims);
        }

        void initializer(String aString, String delim, bool returnDelims) {
            // Both string and delimiters must be non-null, so a null delimiter passed to
            // nextToken(String) is not caught here.
            if (aString == null || delim == null) {
                throw new ArgumentNullException();
            }
            currentPosition = 0;
            newPosition = -1;
            str = aString;
            maxPosition = aString.Length;
            delimiters = delim;
            retDelims = returnDelims;
            setMaxDelimChar();
        }

        /**
         * Skips delimiters starting from the specified position. If retDelims
         * is false, returns the index of the first non-delimiter character at or
         * after startPos. If retDelims is true, startPos is returned.
         */
        private int skipDelimiters(int startPos) {
            int position = startPos;
            // When delimiters are returned as tokens, nothing is skipped.
            while (!retDelims && position < maxPosition) {
                char c = str[position];
                if ((c > maxDelimChar) || (delimiters.IndexOf(c) < 0)) {
                    break;
                }
                position++;
            }
            return position;
        }

        /**
         * Skips ahead from startPos and returns the index of the next delimiter
         * character encountered, or maxPosition if no such delimiter is found.
         */
        private int scanToken(int startPos) {
            int position = startPos;
            while (position < maxPosition) {
                char c = str[position];
                // Stops at the first delimiter, so a token never includes one.
                if ((c <= maxDelimChar) && (delimiters.IndexOf(c) >= 0))
                    break;
                position++;
            }
            // With retDelims, a delimiter at the start becomes a one-char token. Example: for
            // "a,b" with ",", the tokens are "a", ",", "b".
            if (retDelims && (startPos == position)) {
                char c = str[position];
                if ((c <= maxDelimChar) && (delimiters.IndexOf(c) >= 0))
                    position++;
            }
            return position;
        }

        /**
         * Tests if there are more tokens available from this tokenizer's string.
         * If this method returns <tt>true</tt>, then a subsequent call to
         * <tt>nextToken</tt> with no argument will successfully return a token.
         *
         * @      <code>true</code> if and only if there is at least one token
         *          in the string after the current position; <code>false</code>
         *          otherwise.
         */
        public virtual bool hasMoreTokens() {
            /*
             * Temporarily store this position and use it in the following
             * nextToken() method only if the delimiters haven't been changed in
             * that nextToken() invocation.
             */
            newPosition = skipDelimiters(currentPosition);
            // Caches the skip result so the next nextToken call can reuse it instead of scanning
            // again.
            return (newPosition < maxPosition);
        }

        /**
         * Returns the next token from this string tokenizer.
         *
         * @      the next token from this string tokenizer.
         */
        public virtual String nextToken() {
            /*
             * If next position already computed in hasMoreElements() and
             * delimiters have not changed between the computation and this invocation,
             * then use the computed value.
             */
            currentPosition = (newPosition >= 0 && !delimsChanged) ?
                newPosition : skipDelimiters(currentPosition);

            /* Reset these anyway */
            delimsChanged = false;
            // The cache is cleared after every token so that a stale lookahead is never reused.
            newPosition = -1;

            // Returns null at the end rather than throwing; callers can test for null or call
            // hasMoreTokens first.
            if (currentPosition >= maxPosition)
                return null;
            int start = currentPosition;
            currentPosition = scanToken(currentPosition);
            return str.Substring(start, currentPosition - start);
        }

        /**
         * Returns the next token in this string tokenizer's string. First,
         * the set of characters considered to be delimiters by this
         * <tt>StringTokenizer</tt> object is changed to be the characters in
         * the string <tt>delim</tt>. Then the next token in the string
         * after the current position is returned. The current position is
         * advanced beyond the recognized token.  The new delimiter set
         * remains the default after this call.
         */
        public virtual String nextToken(String delim) {
            // The new delimiters stay in effect for all later calls. delimsChanged makes nextToken
            // ignore a lookahead that was computed with the old set.
            delimiters = delim;

            /* delimiter string specified, so set the appropriate flag. */
            delimsChanged = true;

            setMaxDelimChar();
            return nextToken();
        }

        public virtual bool MoveNext() {
            // MoveNext does not advance; the advance happens when Current is read, so reading
            // Current twice per MoveNext skips a token.
            return (this.hasMoreTokens());
        }

        public virtual Object Current {
            get { return nextToken(); }
        }

        /**
         * Calculates the number of times that this tokenizer's
         * <code>nextToken</code> method can be called before it returns
         * <code>null</code>. The current position is not advanced.
         *
         * @      the number of tokens remaining in the string using the current
         *          delimiter set.
         */
        public virtual int countTokens() {
            // Scans on a local copy so currentPosition and the cached lookahead are left
            // untouched. Example: for " a  b " with whitespace delimiters, the count is 2.
            int count = 0;
            int currpos = currentPosition;
            while (currpos < maxPosition) {
                currpos = skipDelimiters(currpos);
                if (currpos >= maxPosition)
                    break;
                currpos = scanToken(currpos);
                count++;
            }
            return count;
        }
    }
}
