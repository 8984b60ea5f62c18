/*
 * Runs path operations against two backing locations, converting each path with a primary and a
 * secondary converter after DriveMapping strips its location key. Each method applies one
 * combining rule: a short-circuit OR or AND of a predicate, a run on both sides with merged
 * results, or a try on the primary with a fallback to the secondary when a predicate fails or a
 * listed exception type is thrown. Some overloads report the side used through UnifiedVolumeType.
 * The primary side is always attempted first.
 */
namespace Torrora.Common.Filesystem
{
    using System;
    using System.Linq;
    using Shell;
    using IO;
    using Shell.Exceptions;
    using Utilities;
    using Utilities.Events;

    internal class UnifiedFileSystemHelper
    {
        private readonly IPathFormatConverter _primaryPathConverter;
        private readonly IPathFormatConverter _secondaryPathConverter;

        internal UnifiedFileSystemHelper(IPathFormatConverter primaryPathConverter, IPathFormatConverter secondaryPathConverter)
        {
            _primaryPathConverter   = primaryPathConverter;
            _secondaryPathConverter = secondaryPathConverter;
            return;
        }

        /// <summary>
        /// Short-circuit OR: returns true as soon as the primary path passes, and the secondary
        /// path is converted and tested only when it fails, so the predicate runs once or twice.
        /// </summary>
        public bool LogicalOrPrimarySecondary(string path, Predicate<string> predicate)
        {
            // Stripping the key first means both converters receive the same key-free path.
            path = DriveMapping.RemoveLocationKey(path);

            var primaryPath = _primaryPathConverter.ConvertTo(path);
            if(predicate(primaryPath))
            {
                return true;
            }

            var secondaryPath = _secondaryPathConverter.ConvertTo(path);
            return predicate(secondaryPath);
        }

        /// <summary>
        /// Discards which volume matched; the overload called here strips the keys as well.
        /// </summary>
        public bool LogicalOrPrimarySecondary(string source, string destination, Func<string, string, bool> predicate)
        {
            source      = DriveMapping.RemoveLocationKey(source);
            destination = DriveMapping.RemoveLocationKey(destination);

            UnifiedVolumeType volume;
            return LogicalOrPrimarySecondary(source, destination, predicate, out volume);
        }

        /// <summary>
        /// The volume is set to Secondary whenever the primary test fails, even when the secondary
        /// test fails too, so it is meaningful only when the result is true.
        /// </summary>
        public bool LogicalOrPrimarySecondary(string source, string destination, Func<string, string, bool> predicate, out UnifiedVolumeType volume)
        {
            source      = DriveMapping.RemoveLocationKey(source);
            destination = DriveMapping.RemoveLocationKey(destination);

            var primarySource = _primaryPathConverter.ConvertTo(source);
            var primaryDestination = _primaryPathConverter.ConvertTo(destination);
            if (predicate(primarySource, primaryDestination))
            {
                volume = UnifiedVolumeType.Primary;
                return true;
            }

            volume = UnifiedVolumeType.Secondary;

            var secondarySource      = _secondaryPathConverter.ConvertTo(source);
            var secondaryDestination = _secondaryPathConverter.ConvertTo(destination);
            return predicate(secondarySource, secondaryDestination);
        }

        /// <summary>
        /// Short-circuit AND: a false on the primary path returns false without converting or
        /// testing the secondary path.
        /// </summary>
        public bool LogicalAndPrimarySecondary(string path, Predicate<string> predicate)
        {
            path = DriveMapping.RemoveLocationKey(path);

            var primaryPath = _primaryPathConverter.ConvertTo(path);
            if(!predicate(primaryPath))
            {
                return false;
            }

            var secondaryPath = _secondaryPathConverter.ConvertTo(path);
            return predicate(secondaryPath);
        }

        /// <summary>
        /// Unlike the OR form, both predicates always run before their results are combined, so any
        /// side effects happen on both locations.
        /// </summary>
        public bool AgainstBothPrimarySecondary(string path, Predicate<string> predicate)
        {
            path = DriveMapping.RemoveLocationKey(path);

            var primaryPath   = _primaryPathConverter.ConvertTo(path);
            var resultPrimary = predicate(primaryPath);

            var secondaryPath   = _secondaryPathConverter.ConvertTo(path);
            var resultSecondary = predicate(secondaryPath);

            return resultPrimary || resultSecondary;
        }

        /// <summary>
        /// Runs the action on the primary path and then the secondary path; an exception from the
        /// primary call prevents the secondary call.
        /// </summary>
        public void AgainstBothPrimarySecondary(string path, Action<string> action)
        {
            path = DriveMapping.RemoveLocationKey(path);

            action(_primaryPathConverter  .ConvertTo(path));
            action(_secondaryPathConverter.ConvertTo(path));
            return;
        }

        /// <summary>
        /// Applies the action on every side whose source passes the predicate, so both sides may be
        /// processed, and exceptionAction runs only when neither passes. Only the source is tested;
        /// the destination is converted for the matching side. For example, a source present on
        /// both sides is acted on twice, while a source on neither side goes to exceptionAction.
        /// </summary>
        public void AgainstBothPrimarySecondary(string sourcePath, string destinationPath, Predicate<string> predicate, Action<string, string> action, Action exceptionAction)
        {
            bool pathValidatedAndCopyCompleted = false;

            sourcePath      = DriveMapping.RemoveLocationKey(sourcePath);
            destinationPath = DriveMapping.RemoveLocationKey(destinationPath);

            var primarySourcePath = _primaryPathConverter.ConvertTo(sourcePath);
            if(predicate(primarySourcePath))
            {
                action(primarySourcePath, _primaryPathConverter.ConvertTo(destinationPath));
                pathValidatedAndCopyCompleted = true;
            }

            var secondarySourcePath = _secondaryPathConverter.ConvertTo(sourcePath);
            if(predicate(secondarySourcePath))
            {
                action(secondarySourcePath, _secondaryPathConverter.ConvertTo(destinationPath));
                pathValidatedAndCopyCompleted = true;
            }

            if(!pathValidatedAndCopyCompleted)
            {
                exceptionAction();
            }
            return;
        }

        /// <summary>
        /// Runs the function on primary paths; if it throws an exception assignable to any listed
        /// type, the function is retried on secondary paths, otherwise the bare throw rethrows it
        /// with its stack trace. The conversions sit inside the try and are filtered the same way.
        /// With no types listed, every exception propagates. The secondary attempt sits outside the
        /// try, so its exceptions reach the caller unfiltered.
        /// </summary>
        public T AgainstPrimaryThenSecondaryOnFailure<T>(string source, string destination, Func<string, string, T> function, params Type[] validExceptions)
        {
            source      = DriveMapping.RemoveLocationKey(source);
            destination = DriveMapping.RemoveLocationKey(destination);

            try
            {
                var primarySource      = _primaryPathConverter .ConvertTo(source);
                var primaryDestination = _primaryPathConverter .ConvertTo(destination);
        
                return function(primarySource, primaryDestination);
            }
            catch(Exception e)
            {
                // IsAssignableFrom also matches subclasses, so listing IOException covers
                // FileNotFoundException.
                var exceptionTypes = validExceptions.Where(t => t.IsAssignableFrom(e.GetType()));
                if(!exceptionTypes.Any())
                {
                    throw;
                }
            }

            var secondarySourcePath = _secondaryPathConverter.ConvertTo(source);
            var secondaryDestinationPath = _secondaryPathConverter.ConvertTo(destination);
            return function(secondarySourcePath, secondaryDestinationPath);
        }

        /// <summary>
        /// Same exception-filtered fallback as the generic form; volumeType is Primary only when
        /// the primary action returns normally.
        /// </summary>
        public void AgainstPrimaryThenSecondaryOnFailure(string source, string destination, Action<string, string> action, out UnifiedVolumeType volumeType, params Type[] validExceptions)
        {
            source      = DriveMapping.RemoveLocationKey(source);
            destination = DriveMapping.RemoveLocationKey(destination);

            try
            {
                var primarySource      = _primaryPathConverter .ConvertTo(source);
                var primaryDestination = _primaryPathConverter .ConvertTo(destination);
        
                action(primarySource, primaryDestination);
                volumeType = UnifiedVolumeType.Primary;
                return;
            }
            catch(Exception e)
            {
                var exceptionTypes = validExceptions.Where(t => t.IsAssignableFrom(e.GetType()));
                if(!exceptionTypes.Any())
                {
                    throw;
                }
            }

            volumeType = UnifiedVolumeType.Secondary;

            var secondarySourcePath = _secondaryPathConverter.ConvertTo(source);
            var secondaryDestinationPath = _secondaryPathConverter.ConvertTo(destination);
            action(secondarySourcePath, secondaryDestinationPath);
            return;
        }

        /// <summary>
        /// Discards the reported volume type; the overload called here strips the keys again.
        /// </summary>
        public void AgainstPrimaryThenSecondaryOnFailure(string source, string destination, Action<string, string> action, params Type[] validExceptions)
        {
            source      = DriveMapping.RemoveLocationKey(source);
            destination = DriveMapping.RemoveLocationKey(destination);

            UnifiedVolumeType volumeType;
            AgainstPrimaryThenSecondaryOnFailure(source, destination, action, out volumeType, validExceptions);
            return;
        }


        /// <summary>
        /// Single-path form of the exception-filtered fallback, returning the function's result.
        /// </summary>
        public T AgainstPrimaryThenSecondaryOnFailure<T>(string path, Func<string, T> function, params Type[] validExceptions)
        {
            path = DriveMapping.RemoveLocationKey(path);
            try
            {
                var primaryPath = _primaryPathConverter.ConvertTo(path);
                return function(primaryPath);
            }
            catch(Exception e)
            {
                var exceptionTypes = validExceptions.Where(t => t.IsAssignableFrom(e.GetType()));
                if(!exceptionTypes.Any())
                {
                    throw;
                }
            }

            var secondaryPath = _secondaryPathConverter.ConvertTo(path);
            return function(secondaryPath);
        }

        /// <summary>
        /// Chooses a side by predicate instead of by exception: the secondary path is used whenever
        /// the primary path fails, and the secondary path itself is never tested.
        /// </summary>
        public T AgainstPrimaryThenSecondaryOnFailure<T>(string path, Func<string, T> function, Predicate<string> predicate)
        {
            path = DriveMapping.RemoveLocationKey(path);

            var primaryPath = _primaryPathConverter.ConvertTo(path);
            if (predicate(primaryPath))
            {
                return function(primaryPath);
            }

            var secondaryPath = _secondaryPathConverter.ConvertTo(path);
            return function(secondaryPath);
        }

        /// <summary>
        /// Action form of the predicate choice; only the primary path's predicate decides, and
        /// exceptions from the action propagate.
        /// </summary>
        public void AgainstPrimaryThenSecondaryOnFailure(string path, Action<string> action, Predicate<string> predicate)
        {
            path = DriveMapping.RemoveLocationKey(path);

            var primaryPath = _primaryPathConverter.ConvertTo(path);
            if (predicate(primaryPath))
            {
                action(primaryPath);
                return;
            }

            var secondaryPath = _secondaryPathConverter.ConvertTo(path);
            action(secondaryPath);
        }

        /// <summary>
        /// Exception-filtered fallback that passes the action the volume its path belongs to, so
        /// one delegate can handle both sides.
        /// </summary>
        public void AgainstPrimaryThenSecondaryOnFailure(string path, Action<string, UnifiedVolumeType> action, params Type[] validExceptions)
        {
            path = DriveMapping.RemoveLocationKey(path);

            try
            {
                var primaryPath = _primaryPathConverter.ConvertTo(path);
                action(primaryPath, UnifiedVolumeType.Primary);
                return;
            }
            catch(Exception e)
            {
                var exceptionTypes = validExceptions.Where(t => t.IsAssignableFrom(e.GetType()));
                if(!exceptionTypes.Any())
                {
                    throw;
                }
            }

            var secondaryPath = _secondaryPathConverter.ConvertTo(path);
            action(secondaryPath, UnifiedVolumeType.Secondary);
        }
    }
}
