using System.Collections.Generic;
using CalneVio.Services.Device.BackupRestore;

namespace CalneVio.BackupRestore.Model
{
#if BACKUPRESTORE_OLD_CATEGORY_ERRORS // an older copy of ExtendedCategoryError (Model/ExtendedCategoryError.cs is the one used)
    // Specifies the severity of a single error
    // that that a category may have.
    public enum ExtendedCategoryError
    {
        /// <summary>
        /// VALID is a member too, so a value being present does not mean there is an error.
        /// </summary>
        VALID,
        GENERAL_ERROR,
        ALREADY_RUNNING,
        DEVICE_IO_ERROR,
    };
#endif

    /// <summary>
    /// Encapsulates a CategoryState value and a nullable
    /// ExtendedCategoryError
    /// </summary>
    public class CategoryError
    {
        /// <summary>
        /// Gets and sets the category state
        /// </summary>
        public CategoryState CategoryState { get; set; }

        /// <summary>
        /// Gets and sets the category error
        /// </summary>
        public ExtendedCategoryError? ExtendedError { get; set; }

        /// <summary>
        /// Creates a new instance of this object
        /// </summary>
        /// <param name="cs"></param>
        public CategoryError(CategoryState cs)
        {
            CategoryState = cs;
            ExtendedError = null;
        }

        /// <summary>
        /// Overloaded ctor for coercion of inherent errors to category
        /// states and extended category errors
        /// </summary>
        /// <param name="err"></param>
        public CategoryError(ExtendedCategoryError err)
        {
            // CategoryState keeps its default value here, and Equals ignores it only when both
            // sides carry an extended error.
            ExtendedError = err;
        }

        /// <summary>
        /// Overloaded comparison operator
        /// </summary>
        /// <param name="obj">Item being compared</param>
        /// <returns>Indicator as to whether or not the object
        /// is equal to the current CategoryError</returns>
        public override bool Equals(object obj)
        {
            // A null argument, or any other type, is never equal.
            if (!(obj is CategoryError))
                return false;

            CategoryError oth = (CategoryError)obj;

            // Compare extended errors when both have one, otherwise the category states
            if (oth.ExtendedError != null && ExtendedError != null)
            {
                return (ExtendedError == oth.ExtendedError);
            }
            return (CategoryState == oth.CategoryState);
        }
    }

    /// <summary>
    /// Encapsulates CategoryErrors and lists of categories
    /// </summary>
    public class BackupCategoryError
    {
        /// <summary>
        /// Gets and sets the error type detail
        /// </summary>
        public CategoryError ErrorType { get; set; }

        /// <summary>
        /// Gets and sets the error message
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// Gets and sets the list of categories 
        /// which have this error
        /// </summary>
        public List<string> Categories { get; set; }

        /// <summary>
        /// Ctor for BackupCategoryError
        /// </summary>
        public BackupCategoryError()
        {
            // Starts with an empty list, so categories can be added without a null check.
            Categories = new List<string>();
        }
    }
}
