// Stand-in for the EFCore.BulkExtensions package, which is not served by any registry here: the bulk
// insert MViewer calls. Like the package it writes rows straight to the entity's table (so keyless
// entities such as the parameter log's rows can be inserted), with parameters, in one transaction.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace EFCore.BulkExtensions
{
    public static class DbContextBulkExtensions
    {
        /// <summary>Inserts all entities into their table at once.</summary>
        public static void BulkInsert<T>(this DbContext context, IList<T> entities) where T : class
        {
            var entityType = context.Model.FindEntityType(typeof(T))
                ?? throw new InvalidOperationException($"{typeof(T).Name} is not part of the model.");
            var properties = entityType.GetProperties().Where(p => p.PropertyInfo != null).ToList();
            var columns = string.Join(", ", properties.Select(p => "\"" + p.GetColumnName() + "\""));
            var values = string.Join(", ", properties.Select((_, i) => "@p" + i));

            context.Database.OpenConnection();
            try
            {
                var connection = context.Database.GetDbConnection();
                using var transaction = connection.BeginTransaction();
                using var command = connection.CreateCommand();
                command.Transaction = transaction;
                command.CommandText = $"INSERT INTO \"{entityType.GetTableName()}\" ({columns}) VALUES ({values})";
                var parameters = properties.Select((_, i) =>
                {
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = "@p" + i;
                    command.Parameters.Add(parameter);
                    return parameter;
                }).ToList();

                foreach (var entity in entities)
                {
                    for (int i = 0; i < properties.Count; i++)
                        parameters[i].Value = properties[i].PropertyInfo.GetValue(entity) ?? DBNull.Value;
                    command.ExecuteNonQuery();
                }
                transaction.Commit();
            }
            finally
            {
                context.Database.CloseConnection();
            }
        }
    }
}
