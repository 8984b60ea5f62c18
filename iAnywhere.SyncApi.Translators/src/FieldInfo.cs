using System;

namespace iAnywhere.SyncApi.Translators
{
    /// <summary>
    /// Immutable description of one configuration field; every value is fixed at construction and
    /// the class performs no validation, so null names or IDs pass through unchanged.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FieldInfo
    {
        private readonly String displayName;
        private readonly String fieldID;
        private readonly FieldType fieldType;
        /// <summary>
        /// Stored as a raw integer; this class attaches no meaning to individual bits.
        /// </summary>
        private readonly int flags;
		/// <summary>
		/// Kept as given; nothing here sorts fields or checks for duplicate order values.
		/// </summary>
		private readonly int displayOrder;

        public FieldInfo(String displayName, String fieldID, FieldType fieldType, int flags, int displayOrder)
        {
            this.displayName = displayName;
            this.fieldID = fieldID;
            this.fieldType = fieldType;
            this.flags = flags;
            this.displayOrder = displayOrder;
        }

        /// <summary>
        /// Display name of the field, which will be shown to the user when providing configuration information.
        /// </summary>
        public String DisplayName
        {
            get { return displayName; }
        }

        /// <summary>
        /// ID of the field. If the field has a type tag, the ID must be the tag name.
        /// </summary>
        public String ID
        {
            get { return fieldID; }
        }

        public FieldType Type
        {
            get { return fieldType; }
        }

        public int Flags
        {
            get { return flags; }
        }
		
		public int DisplayOrder
		{
			get { return displayOrder; }
		}
    }
}
