/*
 * Each test clears the test database and then reads back on a fresh context. The tests check that
 * saving inserts or updates by key, that Insert upper-cases by default, and that Get filters,
 * orders and loads related rows.
 */
using System.Linq;
using Lannera.Afx.Services;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>Database&lt;TContext&gt; through ServiceDatabase, each step on a new context.</summary>
    [Collection("Timers and database")]
    public class ServiceDatabaseTests
    {
        private static string SettingValue(string name)
        {
            using (var database = new ServiceDatabase())
            {
                return database.GetByID<Setting>(name).SettingValue;
            }
        }

        [Fact]
        public void SaveAndSaveEntityInsertThenUpdateByKey()
        {
            TestDatabase.Clear();
            // The second pass uses the same keys, so it checks that Save and SaveEntity update the
            // rows the first pass inserted.
            foreach (var value in new[] { "first", "second" })
            {
                using (var database = new ServiceDatabase())
                {
                    database.Save(new Setting { SettingName = "Saved", SettingValue = value });
                }

                using (var database = new ServiceDatabase())
                {
                    database.SaveEntity(new Setting { SettingName = "Entity", SettingValue = value }, "Entity");
                }

                Assert.Equal(value, SettingValue("Saved"));
                Assert.Equal(value, SettingValue("Entity"));
            }
        }

        [Fact]
        public void InsertUpperCasesAndSaveStoresIt()
        {
            TestDatabase.Clear();
            using (var database = new ServiceDatabase())
            {
                // Without the false argument Insert upper-cases the strings, so both the key and
                // the value are stored in upper case; the other tests pass false and keep their
                // names as written.
                database.Insert(new Setting { SettingName = "Case", SettingValue = "lower" });
                database.Save();
            }

            Assert.Equal("LOWER", SettingValue("CASE"));
        }

        [Fact]
        public void GetFiltersOrdersAndIncludes()
        {
            TestDatabase.Clear();
            using (var database = new ServiceDatabase())
            {
                database.Insert(TestDatabase.NewService("A", "TypeA", new ServiceSetting { SettingKey = "k", SettingValue = "v" }), false);
                database.Insert(TestDatabase.NewService("B", "TypeB"), false);
                var cancelled = TestDatabase.NewService("C", "TypeC");
                cancelled.IsCancelled = true;
                database.Insert(cancelled, false);
                database.Save();
                Assert.Equal(new[] { "ServiceID" }, database.GetKeyMembers(cancelled));
            }

            using (var database = new ServiceDatabase())
            {
                // The cancelled service is filtered out and the names sort descending, so B comes
                // first and A, the only one with a setting, comes second.
                var services = database.Get<Service>(s => !s.IsCancelled, q => q.OrderByDescending(s => s.ServiceName), "ServiceSettings").ToList();

                Assert.Equal(new[] { "B", "A" }, services.Select(s => s.ServiceName));
                Assert.Equal("v", services[1].Settings["k"]);
                Assert.Empty(services[0].ServiceSettings);
            }
        }
    }
}
