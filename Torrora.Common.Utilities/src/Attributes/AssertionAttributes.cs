using System;
using JetBrains.Annotations;

namespace Torrora.Common.Utilities.Attributes
{
    #region Assertion Attributes
    /// <summary>
    /// Indicates the condition parameter of an assertion method and how its value is checked.
    /// </summary>
    public sealed class AssertionConditionAttribute : Attribute
    {
        /// <summary>
        /// This attribute marks the condition parameter, together with how its value decides
        /// whether the assertion fires.
        /// </summary>
        public AssertionConditionAttribute(AssertionConditionType conditionType)
        {
            Type = conditionType;
        }

        /// <summary>
        /// Read-only after construction, so one attribute instance always describes a single
        /// condition kind.
        /// </summary>
        public AssertionConditionType Type { get; private set; }
    }

    /// <summary>
    /// Describes dependency between method input and assertion condition.
    /// </summary>
    public enum AssertionConditionType
    {
        /// <summary>
        /// Corresponding value is true (perform assertion once value is false).
        /// </summary>
        IS_TRUE,
        /// <summary>
        /// Corresponding value is false (perform assertion once value is true).
        /// </summary>
        IS_FALSE,
        /// <summary>
        /// Corresponding value is null (perform assertion once value is not null).
        /// </summary>
        IS_NULL,
        /// <summary>
        /// Corresponding value is not null (perform assertion once value is null).
        /// </summary>
        IS_NOT_NULL
    }
    #endregion Assertion Attributes

    #region ImplicitUseAttribute

    /// <summary>
    /// Should be used on attributes and causes ReSharper to not mark symbols marked with such attributes
    /// as unused (as well as by other usage inspections)
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = true)]
    [MeansImplicitUse(ImplicitUseFlags.IncludeMembers)]
    public class MeansImplicitUseAttribute : Attribute
    {
        /// <summary>
        /// With no argument, only the marked symbol counts as used, not its members.
        /// </summary>
        public MeansImplicitUseAttribute()
        {
            UseKindFlags = ImplicitUseFlags.Default;
        }

        /// <summary>
        /// Pass IncludeMembers to also treat every member of the marked type as used.
        /// </summary>
        public MeansImplicitUseAttribute(ImplicitUseFlags useKindFlags)
        {
            UseKindFlags = useKindFlags;
        }

        /// <summary>
        /// Holds the flags given at construction; it cannot change afterwards.
        /// </summary>
        public ImplicitUseFlags UseKindFlags { get; private set; }
    }

    /// <summary>
    /// Identicates that the marked decleration is automatically used.
    /// </summary>
    [Flags]
    public enum ImplicitUseFlags
    {
        /// <summary>
        /// Identifier is used.
        /// </summary>
        Default = 0,
        /// <summary>
        /// All members of the type are used when the type is used.
        /// </summary>
        IncludeMembers = 1
    }
    #endregion
}
