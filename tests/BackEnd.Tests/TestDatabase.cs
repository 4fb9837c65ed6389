/*
 * Gives tests direct SQL access to the PostgreSQL database behind the entity context, using the
 * Npgsql provider rather than Entity Framework. Clear wipes the tables through Query, and
 * NewService builds an unsaved Service for a test to store.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity.Core.EntityClient;
using Lannera.Afx.Services;
using Npgsql;

namespace BackEnd.Tests
{
    /// <summary>Plain SQL on the tests' database, to empty it and to read the status log.</summary>
    public static class TestDatabase
    {
        /// <summary>
        /// The config entry holds an Entity Framework connection string, and
        /// ProviderConnectionString extracts the inner Npgsql part. It is read once, on first use
        /// of the class.
        /// </summary>
        private static readonly string ConnectionString = new EntityConnectionStringBuilder(
            ConfigurationManager.ConnectionStrings["ServiceContext"].ConnectionString).ProviderConnectionString;

        public static void Clear()
        {
            // Truncating all four tables in one statement lets PostgreSQL accept it even where
            // they reference each other. RESTART IDENTITY resets their sequences, so ids start
            // again at 1. The statement returns no rows, so Query gives an empty list.
            Query("TRUNCATE \"ServiceLog\", \"ServiceSetting\", \"Service\", \"Setting\" RESTART IDENTITY");
        }

        /// <summary>The rows of the first two columns that sql returns.</summary>
        public static List<Tuple<object, object>> Query(string sql, params NpgsqlParameter[] parameters)
        {
            var rows = new List<Tuple<object, object>>();
            using (var connection = new NpgsqlConnection(ConnectionString))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                connection.Open();
                command.Parameters.AddRange(parameters);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A one-column query gets null as its second value, and columns after the
                        // second are dropped. Database NULLs come back as DBNull.Value, not null.
                        rows.Add(Tuple.Create(reader.GetValue(0), reader.FieldCount > 1 ? reader.GetValue(1) : null));
                    }
                }
            }

            return rows;
        }

        public static Service NewService(string name, string typeName, params ServiceSetting[] settings)
        {
            // Seconds frequency with PollTime "00:00:01" asks for a poll every second. The object
            // is only built here and is not saved.
            return new Service
            {
                ServiceName = name,
                ServiceTypeName = typeName,
                PollFrequencyID = (short)PollFrequencyEnum.Seconds,
                PollTime = "00:00:01",
                CreatedDate = DateTime.Now,
                UpdatedDate = DateTime.Now,
                ServiceSettings = settings
            };
        }
    }
}
