/*
 * Creates typed data access objects bound to a connection string. The schema is built once in the
 * static constructor. Every access object returned shares that schema and the adapter factory made
 * from it.
 */
using System;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities;

// ReSharper disable once CheckNamespace
namespace Torrora.Media.DataAccess
{
    public static class DataAccessFactory
    {
        private static readonly InfoAdapterFactory __adapterFactory;
        private static readonly DataSchema __dataSchema;

        static DataAccessFactory()
        {
            var dataSchemaBuilder = new DataSchemaBuilder();
            __dataSchema = dataSchemaBuilder.Build();
            __adapterFactory = new InfoAdapterFactory(__dataSchema);
        }

        /// <summary>
        /// Validates T first, then builds a new DataPersistence and binds the result to
        /// connectionString before returning it. Each new DataPersistence creates an adapter for
        /// every InfoType.
        /// </summary>
        public static DataAccessApi<T> GetDataAccess<T>(InfoType type, string connectionString)
        {
            ValidateFormat(typeof(T), type);
            var dataPersistence = new DataPersistence(__adapterFactory);
            var dataAccess = new DataAccessApi<T>(dataPersistence, __dataSchema, type);
            dataAccess.Bind(connectionString);
            return dataAccess;
        }

        /// <summary>
        /// Throws InvalidOperationException unless T is exactly the class type the schema records
        /// for infoType; a base or derived type fails as well.
        /// </summary>
        private static void ValidateFormat(Type type, InfoType infoType)
        {
            if (type != __dataSchema.GetObjectVersions(infoType).ClassType)
                throw new InvalidOperationException(LogConstants.DATA_ACCESS_API_VALIDATE_FORMAT);
        }
    }
}
