/*
 * Tests FlowModel over fakes: the linker fake maps four FlowKeys to view-model types and throws
 * for any other, each test sets the required steps the sequence fake returns, and the navigation
 * fake records which page name was opened. The tests check that beginning a flow opens the
 * lowest-ranked step, or the target page when there are no steps. They also check that
 * GetNextNavigationModelType then returns the later steps in rank order, and that FlowEnded leaves
 * no next step.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.Model.SQLTableModel;
using TraceApp.Utils;
using TraceApp.ViewModels;
using Xunit;

namespace TraceApp.Tests.App
{
    public class FlowModelTests
    {
        private readonly Fake<INavigationService> _navigation = Fake<INavigationService>.Create();
        private readonly Fake<IFlowSequenceService> _sequence = Fake<IFlowSequenceService>.Create();
        private readonly Fake<IFlowPageModelLinker> _linker = Fake<IFlowPageModelLinker>.Create();

        public FlowModelTests()
        {
            var entryPoints = new Dictionary<FlowKey, Type>
            {
                { FlowKey.Welding, typeof(WeldingViewModel) },
                { FlowKey.GeoPosition, typeof(GeoPositionViewModel) },
                { FlowKey.Torque, typeof(NMManualTorqueViewModel) },
                { FlowKey.JobData, typeof(JobDataViewModel) }
            };
            // Any key outside the four, such as Ndt in the first test, makes the linker throw.
            _linker.Answers[nameof(IFlowPageModelLinker.FindModelEntryPointByFlowKey)] = args =>
                entryPoints.TryGetValue((FlowKey)args[0], out var type) ? type : throw new Exception("No entry point");
        }

        /// <summary>
        /// DisplayOrder is the rank the flow orders steps by, so a test can list the steps out of
        /// order.
        /// </summary>
        private static FlowSequence Step(FlowKey key, int rank) => new FlowSequence { FlowKey = key, DisplayOrder = rank };

        /// <summary>
        /// Name of the page given to the latest NavigateAsync call, or null if it was never called.
        /// </summary>
        private string NavigatedTo => (string)_navigation.Call(nameof(INavigationService.NavigateAsync))?[0];

        [Fact]
        public async Task TheFlowWalksTheRequiredStepsByRankThenEnds()
        {
            // The required steps as the service gives them; Ndt has no page that opens it.
            _sequence.Answers[nameof(IFlowSequenceService.GetRequiredSequence)] = _ => Task.FromResult(new List<FlowSequence>
            {
                Step(FlowKey.Torque, 3), Step(FlowKey.Ndt, 4), Step(FlowKey.Welding, 1), Step(FlowKey.GeoPosition, 2)
            });
            var flow = new FlowModel(_sequence.Object, _linker.Object, _navigation.Object);

            // The rank-1 step, Welding, opens instead of the requested WorkViewModel.
            await flow.BeginFlowOrNavigateTo(typeof(WorkViewModel));
            Assert.Equal(nameof(WeldingViewModel), NavigatedTo);

            // Each call moves one step on: Welding (1), then GeoPosition (2), then Torque (3).
            Assert.Equal(typeof(GeoPositionViewModel), flow.GetNextNavigationModelType());
            Assert.True(flow.CanNavigateToNextStep());
            Assert.Equal(typeof(NMManualTorqueViewModel), flow.GetNextNavigationModelType());
            Assert.True(flow.CanNavigateToNextStep());

            // After Torque only Ndt (rank 4) is left, and it has no entry point, so the flow has
            // no next step.
            Assert.Null(flow.GetNextNavigationModelType());
            Assert.False(flow.CanNavigateToNextStep());
        }

        [Fact]
        public async Task WithoutRequiredStepsTheTargetOpensAndAnEndedFlowHasNoNextStep()
        {
            // With an empty required sequence no flow starts and the target page itself opens.
            _sequence.Answers[nameof(IFlowSequenceService.GetRequiredSequence)] = _ => Task.FromResult(new List<FlowSequence>());
            var flow = new FlowModel(_sequence.Object, _linker.Object, _navigation.Object);

            await flow.BeginFlowOrNavigateTo(typeof(WorkViewModel));
            Assert.Equal(nameof(WorkViewModel), NavigatedTo);
            Assert.False(flow.CanNavigateToNextStep());

            // The second begin starts a two-step flow, JobData then Welding; FlowEnded then drops
            // it, so no step is offered although Welding was still ahead.
            _sequence.Answers[nameof(IFlowSequenceService.GetRequiredSequence)] = _ => Task.FromResult(new List<FlowSequence> { Step(FlowKey.JobData, 1), Step(FlowKey.Welding, 2) });
            await flow.BeginFlowOrNavigateTo(typeof(WorkViewModel));
            flow.FlowEnded();
            Assert.Null(flow.GetNextNavigationModelType());
            Assert.False(flow.CanNavigateToNextStep());
        }
    }
}
