using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using JetBrains.Annotations;
using Torrora.Common.Utilities.Attributes;

namespace Torrora.Common.Utilities
{
    /// <summary>
    /// A class of functions that check common logic conditions
    /// </summary>
    public static class Validate
    {
        /// <summary>
        /// Check that the given argument is not null
        /// </summary>
        /// <param name="argument">An object argument</param>
        /// <param name="argumentName">The target name or object we are making sure isn't null</param>
        /// <exception cref="ArgumentNullException">Thrown when the condition is false.</exception>
        [AssertionMethod]
        public static void ParamNotNull<T>([NoEnumeration] T argument,
            [InvokerParameterName]string argumentName)
            where T : class
        {
            // ReferenceEquals is used so that an overloaded == on T cannot make a null argument
            // pass or a live one fail.
            if (ReferenceEquals(argument, null))
            {
                throw new ArgumentNullException(argumentName);
            }
        }


        /// <summary>
        /// Check that the given string is not null or empty
        /// </summary>
        /// <param name="argument">A string argument</param>
        /// <param name="argumentName">The target name or object we are making sure isn't null</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when the condition is false.</exception>
        public static void ParamNotNullOrEmpty([NotNull] [InvokerParameterName] string argument,
           [InvokerParameterName] string argumentName)
        {
            // The null check runs first so that a null string raises ArgumentNullException rather
            // than the out-of-range exception raised for an empty one.
            ParamNotNull(argument, argumentName);
            if (string.IsNullOrEmpty(argument))
            {
                // An empty string is reported as out of range, not as null, so callers can tell
                // the two cases apart by exception type.
                throw new ArgumentOutOfRangeException(argumentName);
            }
        }

        /// <summary>
        /// Validate that the given array is not null and not has a length of 0
        /// </summary>
        /// <typeparam name="T">The type of the array</typeparam>
        /// <param name="argument">An array</param>
        /// <param name="argumentName">The name of the array</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when the condition is false.</exception>
        public static void ParamNotNullOrEmpty<T>([NotNull] T[] argument,
         [InvokerParameterName]string argumentName)
        {
            ParamNotNull(argument, argumentName);
            // LongLength is read so that arrays longer than int.MaxValue elements are still
            // measured correctly; an empty array fails here.
            if (argument.LongLength <= 0L)
            {
                throw new ArgumentOutOfRangeException(argumentName);
            }
        }

        /// <summary>
        /// Check that a signed number is in a given range
        /// </summary>
        /// <param name="argument">A signed number</param>
        /// <param name="low">A lower bounds</param>
        /// <param name="high">An upper bounds</param>
        /// <param name="argumentName">The name of the argument</param>
        public static void ParamWithinRange(long argument, long low, long high,
            [InvokerParameterName]string argumentName)
        {
            // Both bounds are inclusive, so an argument equal to low or high passes; if low is
            // greater than high, every value fails.
            if (argument < low || argument > high)
            {
                throw new ArgumentOutOfRangeException(argumentName);
            }
        }

        /// <summary>
        /// Check that an unsigned number is in a given range
        /// </summary>
        /// <param name="argument">An unsigned number</param>
        /// <param name="low">A lower bounds</param>
        /// <param name="high">An upper bounds</param>
        /// <param name="argumentName">The name of the argument</param>
        public static void ParamWithinRange(ulong argument, ulong low, ulong high,
            [InvokerParameterName]string argumentName)
        {
            if (argument < low || argument > high)
            {
                throw new ArgumentOutOfRangeException(argumentName);
            }
        }

        /// <summary>
        /// Check that a signed number is in a given range
        /// </summary>
        /// <param name="argument">A signed number</param>
        /// <param name="low">A lower bounds</param>
        /// <param name="high">An upper bounds</param>
        /// <param name="argumentName">The name of the argument</param>
        public static void ParamWithinRange(double argument, double low, double high,
            [InvokerParameterName]string argumentName)
        {
            // A NaN argument fails neither comparison, so NaN always passes this check.
            if (argument < low || argument > high)
            {
                throw new ArgumentOutOfRangeException(argumentName);
            }
        }

        /// <summary>
        /// Check that a number is zero
        /// </summary>
        /// <param name="argument">A signed number</param>
        /// <param name="argumentName">The name of the argument</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when the condition is false.</exception>
        public static void ParamIsZero(long argument,
            [InvokerParameterName]string argumentName)
        {
            if (argument != 0)
            {
                throw new ArgumentOutOfRangeException(argumentName);
            }
        }

        /// <summary>
        ///  Check that a number is not zero
        /// </summary>
        /// <param name="argument">A signed number</param>
        /// <param name="argumentName">The name of the argument</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when the condition is false.</exception>
        public static void ParamNotZero(long argument,
            [InvokerParameterName]string argumentName)
        {
            if (argument == 0)
            {
                throw new ArgumentOutOfRangeException(argumentName);
            }
        }

        /// <summary>
        ///  Check that a number is greater than zero
        /// </summary>
        /// <param name="argument">A signed number</param>
        /// <param name="argumentName">The name of the argument</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when the condition is false.</exception>
        public static void ParamGreaterThanZero(long argument,
            [InvokerParameterName]string argumentName)
        {
            if (argument <= 0)
            {
                throw new ArgumentOutOfRangeException(argumentName);
            }
        }

        /// <summary>
        ///  Check that a number is not negative
        /// </summary>
        /// <param name="argument">A signed number</param>
        /// <param name="argumentName">The name of the argument</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when the condition is false.</exception>
        public static void ParamNonNegative(long argument,
            [InvokerParameterName]string argumentName)
        {
            if (argument < 0)
            {
                throw new ArgumentOutOfRangeException(argumentName);
            }
        }

        /// <summary>
        /// Check that an object is a valid COM object
        /// </summary>
        /// <param name="argument">An object</param>
        /// <param name="argumentName">The name of the argument</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when the condition is false.</exception>
        public static void ParamIsComObject(object argument, [InvokerParameterName]string argumentName)
        {
            ParamNotNull(argument, argumentName);
            // Marshal.IsComObject is true only for runtime callable wrappers, so a managed object
            // implementing a COM interface is rejected.
            if (!Marshal.IsComObject(argument))
            {
                throw new ArgumentOutOfRangeException(argumentName);
            }
        }

        /// <summary>
        /// An integer is:
        ///    a valid index for a buffer
        ///    buffer is reasonably long
        /// </summary>
        /// <param name="buffer">The target buffer</param>
        /// <param name="offset">The target index to check</param>
        /// <param name="bufferName">The name of the target buffer</param>
        /// <param name="offsetName">The name of the target offset</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when the condition is false.</exception>
        public static void ParamIndex<T>(T[] buffer, int offset, string bufferName, string offsetName)
        {
            ParamNotNull(buffer, bufferName);

            // Buffers of int.MaxValue - 1 elements or more are rejected outright, before the
            // offset is checked.
            if (buffer.LongLength >= int.MaxValue - 1)
            {
                throw new ArgumentOutOfRangeException(bufferName);
            }
            // For an empty buffer the range is 0 to -1, so every offset is rejected.
            ParamWithinRange(offset, 0, buffer.Length - 1, offsetName);
        }

        /// <summary>
        /// An integer is:
        ///    a valid index for a buffer
        ///    buffer is reasonably long
        /// </summary>
        /// <param name="list">The target buffer</param>
        /// <param name="offset">The target index to check</param>
        /// <param name="listName">The name of the target buffer</param>
        /// <param name="offsetName">The name of the target offset</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when the condition is false.</exception>
        public static void ParamIndex<T>(System.Collections.Generic.IList<T> list, int offset, string listName, string offsetName)
        {
            ParamNotNull(list, listName);

            // Lists at or above int.MaxValue - 1 elements are rejected, the same limit used for
            // arrays.
            if (list.Count >= int.MaxValue - 1)
            {
                throw new ArgumentOutOfRangeException(listName);
            }
            // For an empty list the range is 0 to -1, so every offset is rejected.
            ParamWithinRange(offset, 0, list.Count - 1, offsetName);
        }

        /// <summary>
        /// Check that an enumerated type value is within the range of valid values
        /// </summary>
        /// <param name="argument">An enumerated value</param>
        /// <param name="argumentName">Name of the target parameter to check</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when the condition is false.</exception>
        public static void ParamEnumIsDefined(object argument, string argumentName)
        {
            if (!TryEnumIsDefined(argument))
            {
                throw new ArgumentOutOfRangeException(argumentName, argument, "Enumerated value is not defined.");
            }
        }

        /// <summary>
        /// Check that an enumerated type value is within the range of valid values
        /// </summary>
        /// <param name="argument">An enumerated value</param>
        /// <returns>True when the value is defined by its enumerated type.</returns>
        public static bool TryEnumIsDefined(object argument)
        {
            // A null argument throws NullReferenceException here, and a non-enum value makes
            // Enum.IsDefined throw ArgumentException.
            Type enumType = argument.GetType();
            // A combination of [Flags] values that has no single named member counts as not
            // defined, so it is rejected.
            return Enum.IsDefined(enumType, argument);
        }

        /// <summary>
        /// Check that an offset and length pair are within the bounds of an array.
        /// </summary>
        /// <typeparam name="T">The type of the array to check</typeparam>
        /// <param name="buffer">An array to check</param>
        /// <param name="offset">The offset to check</param>
        /// <param name="length">The length to check</param>
        /// <param name="bufferName">The name of the buffer</param>
        /// <param name="offsetName">The name of the offset argument</param>
        /// <param name="lengthName">The name of the length argument</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when the condition is false.</exception>
        public static void ParamOffsetAndLength<T>(T[] buffer, long offset, long length,
            string bufferName, string offsetName, string lengthName)
        {
            ParamNotNull(buffer, bufferName);
            // The offset may equal the buffer length, which allows a zero-length range at the very
            // end.
            ParamWithinRange(offset, 0L, buffer.LongLength, offsetName);
            ParamWithinRange(length, 0L, buffer.LongLength, lengthName);
            long val = offset + length;
            // The sum must stay between offset and the length, so offset 8 with length 4 on a
            // 10-element buffer fails (12 is greater than 10). A sum that overflows to a negative
            // value falls below offset and also fails.
            ParamWithinRange(val, offset, buffer.Length, lengthName);
        }

        /// <summary>
        /// The disposed type is read from the stack frame two levels up, which is the caller of the
        /// public NotDisposed overload.
        /// </summary>
        static void InternalNotDisposedInferCaller(bool aliveCondition)
        {
            if (!aliveCondition)
            {
                // Frame 2 is correct only when this method is reached through exactly one wrapper.
                // Calling it directly, or inlining by the JIT, would report the wrong type.
                var frame = new StackFrame(2);
                string callerName = frame.GetMethod().DeclaringType.FullName;
                throw new ObjectDisposedException(callerName);
            }
        }

        /// <summary>
        /// Check that an object hasn't been disposed.
        /// </summary>
        /// <param name="aliveCondition">If True, then we haven't previously disposed the object.</param>
        /// <exception cref="ObjectDisposedException">Thrown when the condition is false.</exception>
        public static void NotDisposed(bool aliveCondition)
        {
            InternalNotDisposedInferCaller(aliveCondition);
        }

        /// <summary>
        /// Check that an object hasn't been disposed.
        /// </summary>
        /// <param name="obj">The target object</param>
        /// <exception cref="ObjectDisposedException">Thrown when the condition is false.</exception>
        public static void NotDisposed(DisposableBase obj)
        {
            // A null obj throws NullReferenceException here, not ObjectDisposedException.
            InternalNotDisposedInferCaller(!obj.IsDisposed);
        }

        /// <summary>
        /// Check that an object hasn't been disposed.
        /// </summary>
        /// <param name="aliveCondition">If True, then we haven't previously disposed the object.</param>
        /// <param name="objectName">When it is, the name of the object is the exception</param>
        /// <exception cref="ObjectDisposedException">Thrown when the condition is false.</exception>
        public static void NotDisposed(bool aliveCondition, string objectName)
        {
            if (!aliveCondition)
            {
                throw new ObjectDisposedException(objectName);
            }
        }


        /// <summary>
        /// Assertion to verify an object is not null.
        /// </summary>
        /// <param name="obj">An object to check.</param>
        /// <exception cref="InvalidOperationException">Thrown when the condition is false.</exception>
        public static void AssertNotNull(object obj)
        {
            if (obj == null)
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Assertion to verify an object is null.
        /// </summary>
        /// <param name="obj">An object to check.</param>
        /// <exception cref="InvalidOperationException">Thrown when the condition is false.</exception>
        public static void AssertIsNull(object obj)
        {
            if (obj != null)
            {
                // The object's ToString output goes into the message, so it should not expose
                // anything sensitive.
                throw new InvalidOperationException(string.Format("Object was not null when expected to be: {0}", obj));
            }
        }

        /// <summary>
        /// Assertion to verify a condition is true
        /// </summary>
        /// <param name="condition">A condition that is either true or false</param>
        /// <exception cref="Exception">Thrown when the condition is false.</exception>
        public static void AssertIsTrue<E>(bool condition) where E : Exception, new()
        {
            if (!condition)
            {
                // E must have a public parameterless constructor, so the exception thrown carries
                // no message.
                throw new E();
            }
        }

        /// <summary>
        /// Assertion to verify a condition is false
        /// </summary>
        /// <param name="condition">A condition that is either true or false</param>
        /// <exception cref="Exception">Thrown when the condition is true.</exception>
        public static void AssertIsFalse<E>(bool condition) where E : Exception, new()
        {
            if (condition)
            {
                throw new E();
            }
        }

        /// <summary>
        /// Assertion to verify a string is not null and not empty
        /// </summary>
        /// <param name="str">A string to check</param>
        /// <exception cref="InvalidOperationException">Thrown when the condition is false.</exception>
        public static void AssertIsNotNullOrEmpty(string str)
        {
            // A null string raises the generic InvalidOperationException; only an empty one gets
            // the descriptive message.
            AssertNotNull(str);
            if (string.IsNullOrEmpty(str))
            {
                throw new InvalidOperationException("String was empty when expected to be not empty");
            }
        }
    }
}
