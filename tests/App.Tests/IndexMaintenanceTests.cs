/*
 * Checks that IndexMaintenance.Optimize forces a full collection by watching the max-generation
 * collection count rise.
 */
namespace App.Tests
{
    using System;
    using Xunit;

    public class IndexMaintenanceTests
    {
        [Fact]
        public void Optimize_RunsAFullCollection()
        {
            int before = GC.CollectionCount(GC.MaxGeneration);

            IndexMaintenance.Optimize();

            Assert.True(GC.CollectionCount(GC.MaxGeneration) > before);
        }
    }
}
