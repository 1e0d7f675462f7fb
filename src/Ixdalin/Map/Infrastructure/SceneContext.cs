/*
 * Maps scenes, scene nodes, scene images and client requests to the database, and serves as the
 * unit of work for the scene repository. SaveEntitiesAsync gathers domain events from tracked
 * entities and saves. It publishes those events through the mediator only after the save succeeds.
 * It turns failures into an OperationResult carrying an HTTP status instead of throwing. Pending
 * events are cleared from the entities whatever the outcome.
 */
using Ixdalin.Map.Domain.AggregatesModel.SceneAggregate;
using Ixdalin.Map.Domain.Common;
using Ixdalin.Map.Infrastructure.EntityConfigurations;
using Ixdalin.Map.Infrastructure.Extensions;
using Ixdalin.Map.Infrastructure.Idempotency;
using MediatR;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Map.Infrastructure
{
    public class SceneContext : DbContext, IUnitOfWork
    {
        private readonly IMediator _mediator;
		public DbSet<Scene> Scenes { get; set; }
        public DbSet<SceneNode> SceneNodes { get; set; }
        public DbSet<SceneImage> SceneImages { get; set; }

        public const string DefaultSchema = "map";

        public SceneContext(DbContextOptions<SceneContext> options, IMediator mediator) : base(options)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.ApplyConfiguration(new ClientRequestEntityTypeConfiguration());
            modelBuilder.ApplyConfiguration(new SceneEntityTypeConfiguration());
            modelBuilder.ApplyConfiguration(new SceneImageEntityTypeConfiguration());
            modelBuilder.ApplyConfiguration(new SceneNodeEntityTypeConfiguration());
        }

        public async Task<OperationResult> SaveEntitiesAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                // Events are gathered before saving because a successful save detaches deleted
                // entries, and their events would then no longer be reachable through the change
                // tracker.
                var domainEvents = CollectDomainEvents(this);

                await base.SaveChangesAsync(true, cancellationToken);
                // A publishing failure lands in the general catch and returns InternalServerError
                // even though the database changes are already committed.
                await _mediator.PublishAsync(domainEvents); //Publish events after db-change succeeds
            }
            catch (DbUpdateConcurrencyException ex)
            {
                // A concurrency mismatch against the stored row maps to 409 Conflict rather than a
                // server error.
                return OperationResult.FailureResult(HttpStatusCode.Conflict, ex);
            }
            catch (Exception e)
            {
                return OperationResult.FailureResult(HttpStatusCode.InternalServerError, e);
            }
            finally
            {
                // Runs on success and failure alike, so events from a failed save are dropped
                // rather than kept for a later attempt.
                ClearDomainEvents(this);
            }

            return OperationResult.SuccessResult;
        }

        #region Private Static Helpers

        private static IList<INotification> CollectDomainEvents(DbContext context)
        {
            // Only entities deriving from Entity with a non-empty event list contribute, and their
            // events are flattened into one list.
            return context.ChangeTracker
                .Entries<Entity>()
                .Where(e => e.Entity.DomainEvents != null && e.Entity.DomainEvents.Any())
                .SelectMany(x => x.Entity.DomainEvents)
                .ToList();
        }

        private static void ClearDomainEvents(DbContext context)
        {
            context.ChangeTracker
                .Entries<Entity>()
                .Where(e => e.Entity.DomainEvents != null && e.Entity.DomainEvents.Any())
                .ToList().ForEach(entity => entity.Entity.ClearDomainEvents());
        }

        #endregion
    }
}
