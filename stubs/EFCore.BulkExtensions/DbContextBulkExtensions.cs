// Stand-in for the EFCore.BulkExtensions package, which is not served by any registry here: the bulk
// insert MViewer calls, handed on to EF Core in one transaction with change tracking off.
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;

namespace EFCore.BulkExtensions
{
    public static class DbContextBulkExtensions
    {
        /// <summary>Inserts all entities into their table and saves them at once.</summary>
        public static void BulkInsert<T>(this DbContext context, IList<T> entities) where T : class
        {
            var detect = context.ChangeTracker.AutoDetectChangesEnabled;
            context.ChangeTracker.AutoDetectChangesEnabled = false;
            try
            {
                using var transaction = context.Database.BeginTransaction();
                context.Set<T>().AddRange(entities);
                context.SaveChanges();
                transaction.Commit();
            }
            finally
            {
                context.ChangeTracker.AutoDetectChangesEnabled = detect;
            }
        }
    }
}
