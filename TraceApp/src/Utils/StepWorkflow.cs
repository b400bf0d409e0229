using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TraceApp.Utils
{
    /// <summary>
    /// A tree of steps: ExecuteStep runs the sub-steps in the order they were added, then this
    /// step's own action. A step that has run is skipped by a later ExecuteStep, so a retry resumes
    /// where a failure stopped; ReInit makes every step run again.
    /// </summary>
    public class StepWorkflow
    {
        private readonly List<StepWorkflow> _steps = new List<StepWorkflow>();
        private Func<Task> _action;
        private bool _done;
        private bool _countsAsStep = true;

        /// <summary>
        /// countsAsStep false keeps the action out of GetEtapeCount (a step that moves no progress).
        /// </summary>
        public StepWorkflow SetStepAction(Func<Task> action, bool countsAsStep = true)
        {
            _action = action;
            _countsAsStep = countsAsStep;
            return this;
        }

        public StepWorkflow AddStubStep(StepWorkflow step)
        {
            _steps.Add(step);
            return this;
        }

        public async Task ExecuteStep()
        {
            foreach (var step in _steps)
            {
                await step.ExecuteStep();
            }

            if (!_done && _action != null)
            {
                await _action();
            }

            _done = true;
        }

        public void ReInit()
        {
            _done = false;
            _steps.ForEach(step => step.ReInit());
        }

        /// <summary>
        /// The number of actions in the tree that count as steps.
        /// </summary>
        public int GetEtapeCount()
        {
            return (_action != null && _countsAsStep ? 1 : 0) + _steps.Sum(step => step.GetEtapeCount());
        }
    }
}
