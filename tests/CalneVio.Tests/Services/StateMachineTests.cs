/*
 * Checks that a StateMachine built from a StateMachineBuilder definition moves only along declared
 * transitions. A jump from Idle straight to Done is refused and leaves the machine in Idle, while
 * Idle to Busy completes once DoneTransition is called.
 */
using System;
using CalneVio.Services.Tasks;
using CalneVio.Services.Tasks.States;
using Xunit;

namespace CalneVio.Tests.Services
{
    public class StateMachineTests
    {
        [Fact]
        public void RefusesTransitionItWasNotBuiltWith()
        {
            var builder = new StateMachineBuilder();
            builder.AddState("Idle");
            builder.AddState("Busy");
            builder.AddState("Done");
            builder.AddTransitionFromTo("Idle", "Busy");
            builder.AddTransitionFromTo("Busy", "Done");
            StateMachineDefinition definition = builder.Construct();
            var machine = new StateMachine<Operation>(definition, "machine");

            var refused = Assert.ThrowsAny<Exception>(() => machine.StartTransitionTo(definition.StateByName("Done")));
            // ThrowsAny accepts any exception type, so the type name narrows it to the refusal.
            Assert.Equal("InvalidTransitionException", refused.GetType().Name);
            Assert.Same(definition.StateByName("Idle"), machine.CurrentState);

            machine.StartTransitionTo(definition.StateByName("Busy"));
            machine.DoneTransition();
            Assert.Same(definition.StateByName("Busy"), machine.CurrentState);
            // Busy still has a declared way out, and the machine must not report that it has
            // ended.
            Assert.False(machine.HasEnded);
        }
    }
}
