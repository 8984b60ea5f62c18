using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using Torrora.Common.Utilities;


namespace Torrora.Media.DataAccess
{
    /// <summary>
    /// Data set return by an InfoAdapter
    /// </summary>
    public sealed class DataSetInfo : DataSet
    {
        private readonly VersionInfo _version;

        #region Constructors
        /// <summary>
        /// Create an empty DataSet at an unspecified version.
        /// </summary>
        public DataSetInfo()
        {
            // The version is left at VersionInfo's default, and no table is added, so ContentTable
            // throws until AddTable is called.
            this._version = new VersionInfo();
        }

        /// <summary>
        /// Create an empty DataSet at the given version.
        /// </summary>
        /// <param name="version"></param>
        public DataSetInfo(VersionInfo version)
        {
            Validate.ParamNotNull(version, "version");
            this._version = version;
        }

        /// <summary>
        /// Create a DataSet at the given version, using the given schema.
        /// </summary>
        /// <param name="version"></param>
        /// <param name="definition"></param>
        public DataSetInfo(VersionInfo version, ObjectDefinition definition)
            : this(version)
        {
            this.AddTable(definition);
        }
        #endregion

        #region Properties
        /// <summary>
        /// The version of the default DataTable (ContentTable).
        /// </summary>
        public VersionInfo Version
        {
            get
            {
                return this._version;
            }
        }
        #endregion Properties

        /// <summary>
        /// Gets the default DataTable (ContentTable).
        /// </summary>
        public DataTable ContentTable
        {
            get
            {
                // Always the first table, so AddTable must have been called at least once.
                return this.Tables[0];
            }
        }

        /// <summary>
        /// Builds a DataTable utilizing the schema and attaches it to the DataSet.
        /// </summary>
        public void AddTable(ObjectDefinition definition)
        {
            //Obtain a reference to the object codifying the schema.
            DataTable table = this.Tables.Add();

            //Create a column for each entry in the schema dictionary, using the property name
            //  as the column name and the associated System.Type based property type as the column
            //  col.
            DataColumn[] columns = new DataColumn[definition.IndexProperties.Count];
            // Columns follow the dictionary's enumeration order, which is also the field order the
            // delimited format reads and writes.
            foreach (string propertyName in definition.PropertyNames)
            {
                DataColumn single = table.Columns.Add(propertyName, definition.PropertyType(propertyName));
                if (definition.HasIndex)
                {
                    int index = definition.IndexProperties.IndexOf(propertyName);
                    // Each key column is put in the slot matching its position in IndexProperties,
                    // so the primary key keeps that order.
                    if (index != -1)
                    {
                        columns[index] = single;
                    }
                }

            }

            // No primary key is set when the definition has no index; a key name that is not a
            // property leaves a null slot.
            if (columns.Length > 0)
            {
                table.PrimaryKey = columns;
            }
        }
    }
}
