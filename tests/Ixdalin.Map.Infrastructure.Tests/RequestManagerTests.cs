/*
 * Checks that a command id is recorded once. The id is unknown at first and is then recorded in
 * one context; in a second context, a repeat throws while the stored row remains with the command
 * type's simple name.
 */
using Ixdalin.Map.Infrastructure.Idempotency;
using System;
using System.Threading.Tasks;
using Xunit;

namespace Ixdalin.Map.Infrastructure.Tests
{
    public class RequestManagerTests
    {
        private class RenameSceneCommand
        {
        }

        [Fact]
        public async Task CommandIdIsRecordedOnce()
        {
            var id = Guid.NewGuid();
            using (var context = Database.NewContext())
            {
                var manager = new RequestManager(context);
                Assert.False(await manager.ExistAsync(id));
                await manager.CreateRequestForCommandAsync<RenameSceneCommand>(id);
            }

            using var fresh = Database.NewContext();
            // A fresh context tracks nothing, so the duplicate is found in the database.
            await Assert.ThrowsAsync<InvalidOperationException>(() => new RequestManager(fresh).CreateRequestForCommandAsync<RenameSceneCommand>(id));
            Assert.True(await new RequestManager(fresh).ExistAsync(id));
            Assert.Equal(nameof(RenameSceneCommand), (await fresh.FindAsync<ClientRequest>(id)).Name);
        }
    }
}
