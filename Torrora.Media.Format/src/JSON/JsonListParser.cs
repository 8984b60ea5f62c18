/*
 * Splits a JSON array, read one character at a time, into one UTF-8 MemoryStream per top-level
 * object, so callers can deserialize items without holding the whole array. A reusable char buffer
 * feeds a lazy iterator that tracks string, escape and brace-depth state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Torrora.Common.Utilities;
using Torrora.Media.Format;

namespace Torrora.Media.Format.JSON
{
    /// <summary>
    /// Parses a (presumably very large) json list into a sequence of streams, one per item in the list.
    /// </summary>
    public class JsonListParser
    {
        const int BufferSize = 1024;
        /// <summary>
        /// GetNextChar keeps its buffer state in these fields across calls: _position indexes the
        /// next unread char and _length counts the valid chars from the last read.
        /// </summary>
        readonly char[] _buffer = new char[BufferSize];
        int _position;
        int _length;

        public IEnumerable<Stream> ToEnumerable(IStreamReader reader)
        {
            int level = 0;
            var insideString = false;
            var insideList = false;
            var nextJsonString = new StringBuilder();
            var escaping = false;

            char next;
            while (GetNextChar(reader, out next))
            {
                // Control characters such as newlines and tabs are dropped everywhere, including
                // inside strings.
                if (char.IsControl(next))
                    continue;

                if (!insideList)
                {
                    if (next == '[')
                    {
                        insideList = true;
                        continue;
                    }
                    // Before the opening bracket only whitespace may appear; any other character
                    // fails this assertion.
                    Validate.AssertIsTrue<InvalidOperationException>(
                        char.IsWhiteSpace(next));
                }

                var wasEscaping = escaping;
                escaping = false;

                // A backslash marks the next character as escaped unless it is itself escaped. An
                // escaped quote therefore leaves insideString unchanged, and a double backslash
                // cancels out.
                if (next == '\\' && !wasEscaping)
                {
                    escaping = true;
                }
                else if (next == '"' && !wasEscaping)
                {
                    insideString = !insideString;
                }
                else if (!insideString)
                {
                    switch (next)
                    {
                        case ']':
                            yield break;
                        case '{':
                            level++;
                            break;
                        case '}':
                            // When depth returns to zero, an item is complete. For [{"a":"}"},
                            // {"b":1}] the streams are {"a":"}"} and {"b":1}, because the brace
                            // inside the string is ignored.
                            if (--level == 0)
                            {
                                nextJsonString.Append(next);
                                yield return new MemoryStream(
                                    Encoding.UTF8.GetBytes(nextJsonString.ToString()));

                                nextJsonString = new StringBuilder();
                                continue;
                            }
                            break;
                    }
                }

                // Only characters inside an object are kept, so commas and whitespace between
                // items are dropped.
                if (level > 0)
                    nextJsonString.Append(next);
            }
            // Reached when input ends before a closing bracket that lies outside any string.
            throw new InvalidOperationException("Non json list format encountered");
        }

        /// <summary>
        /// Custom buffering routine.
        /// </summary>
        bool GetNextChar(IStreamReader reader, out char next)
        {
            if (_position < _length)
            {
                next = _buffer[_position++];
                return true;
            }

            // Refills the buffer from the reader once it is used up; a read of zero characters
            // means end of input.
            _position = 0;
            _length = reader.Read(_buffer, 0, BufferSize);

            if (_length == 0)
            {
                next = '\0';
                return false;
            }

            next = _buffer[_position++];
            return true;
        }
    }
}
