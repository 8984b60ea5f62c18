using NorriRix;
using System.Runtime.InteropServices;

namespace iAnywhere.SyncApi.General
{
    /// <summary>
    /// FilterField
    /// 
    /// Filter fields are a set of fields that allow the choosing of a column which allows the query of objects
    /// to be filtered (ex. filter all contacts with a last name starting with B)
    /// </summary>
    [
    ClassInterface(ClassInterfaceType.None),
    ComDefaultInterface(typeof(IFilterField))
    ]
    public class FilterField : IFilterField
    {
        #region Types
        /// <summary>
        /// eFieldType
        /// 
        /// Used to define what filter field type something is.  This is different than the data type of the field.  These type are not 
        /// relevant to any type of field.  Using the first byte of the filter flags to listing the field this enum doesn't take take into account 
        /// anything else in the filter field.  The remaining bytes take care of the other information.
        /// </summary>
        public enum eFieldType
        {
            /// <summary>
            /// The values start at 1, matching the field type codes passed in. Code 0 has no named
            /// member.
            /// </summary>
            FixedPtField = 1,
            FloatingPtField,
            BoolField,
            StringField,
            DateField,
            TimeField,
            DateTimeField,
        }
        #endregion

        #region constants


        /// <summary>
        /// 1073741824 Flag used to determine whether the field is Filterable
        /// </summary>
        internal const int FILTERABLE_FIELD = 0x40000000;
        /// <summary>
        /// 134217728 Flag used to determine whether the field is shown or invisible in the UI
        /// </summary>
        internal const int HIDDEN_FIELD = 0x08000000;
        /// <summary>
        /// 536870912 Used as an OR with the FilterFlag to determine whether the field is a default or not
        /// </summary>
        internal const int DEFAULT_FIELD = 0x20000000;
        #endregion

        #region Private/Protected Member variables
        private readonly eFieldType m_eFieldType;
        private readonly string m_sId;
        private readonly string m_sName;
        private int m_nDisplayOrder;
        private bool m_bDefaultField;
        private int m_nFlags;
        #endregion

        #region Constructors
        /// <summary>
        /// FilterField constructor
        /// 
        /// Constructs/Initializes a filter field
        /// </summary>
        /// <param name="sName">Name of the field</param>
        /// <param name="sId">Id of the field</param>
        /// <param name="nDisplayOrder">of the field</param>
        /// <param name="nFieldType">data type of the field</param>
        /// <param name="nFlags">that represent the field flags</param>
        internal FilterField(string sName, string sId, int nDisplayOrder, int nFieldType, int nFlags)
        {
            m_sName = sName;
            m_sId = sId;
            m_nDisplayOrder = nDisplayOrder;
            // The code is cast without any check, so an unknown code is kept as an unnamed enum
            // value.
            m_eFieldType = (eFieldType)nFieldType;
            m_bDefaultField = false;
            m_nFlags = nFlags;
        }

        internal FilterField(string sName, string sId, int nDisplayOrder, int nFieldType, bool bIsDefault, int nFlags)
        {
            m_sName = sName;
            m_sId = sId;
            m_nDisplayOrder = nDisplayOrder;
            m_eFieldType = (eFieldType)nFieldType;
            m_bDefaultField = bIsDefault;
            m_nFlags = nFlags;
        }
        #endregion

        #region Methods

        /// <summary>
        /// ToString
        /// 
        /// Returns the fields name as the string
        /// </summary>
        public override string ToString()
        {
            return m_sName;
        }

        /// <summary>
        /// GetId
        /// 
        /// Returns the Id of the filter field that the field is based off of.
        /// </summary>
        public string GetId()
        {
            return m_sId;
        }

        /// <summary>
        /// GetFieldType
        /// 
        /// Returns what the row is (EX. date, fixed, boolean)
        /// </summary>
        public eFieldType GetFieldType()
        {
            return m_eFieldType;
        }

        public bool IsDefaultField
        {
            get
            {
                return m_bDefaultField;
            }
        }
        
        /// <summary>
        /// GetFlags
        /// 
        /// Returns the filter flags of the field 
        /// </summary>
        public int GetFlags()
        {
            return m_nFlags;
        }
        #endregion
    }
}
