/*
 * Simulates a long-running operation by walking a fixed timeline of stages and items, sleeping in
 * short steps and publishing progress until each item's scheduled end time passes. Main adds up
 * the total duration and keeps three running start times: the whole run, the current stage and the
 * current item. It hands these to IterateItem for every item, which writes stage, item and
 * completion fractions into the shared ProgressState. Cancellation is checked after every sleep,
 * and the result given to the constructor is returned unchanged once all stages finish.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// Example asynchronous operation.
    /// </summary>
    internal sealed class ApplyStubOperation : Operation
    {
        #region Constants

        /// <summary>
        /// Milliseconds slept between progress updates; it also bounds, plus scheduling delay, how
        /// late a cancellation request is noticed.
        /// </summary>
        private const Int32 REPORT_INTERVAL = 250;

        #endregion

        #region Fields

        /// <summary>
        /// Stages in the order they are simulated; each stage's Duration feeds both the total and
        /// the stage timeline.
        /// </summary>
        private readonly StubStageInfo[] _StageInfoArray;
        /// <summary>
        /// Returned as-is from Main; nothing here builds or alters it.
        /// </summary>
        private readonly OperationResult _OperationResult;

        #endregion

        #region Constructor(s)

        public ApplyStubOperation(ApplicationInfo applicationInfo, StubStageInfo[] stageInfoArray, OperationResult operationResult, [CallerMemberName] string invocationName = null) :
            base(new OperationRequest(applicationInfo, invocationName))
        {
            _StageInfoArray = stageInfoArray;
            _OperationResult = operationResult;
        }

        #endregion

        #region Methods

        protected override OperationResult Main(CancellationToken cancellationToken)
        {
            // The total is the sum of stage durations only, so item durations do not change it;
            // stages of 10 s and 20 s give 30 s.
            TimeSpan totalDuration = _StageInfoArray.Aggregate(TimeSpan.Zero, (current, next) => current + next.Duration);

            DateTime startDateTime = DateTime.UtcNow;
            DateTime startStageDateTime = startDateTime;
            // The item timeline is absolute: each item's target end is the previous target plus
            // its Duration, so an item that overruns shortens the next item's wait instead of
            // shifting the schedule.
            DateTime startItemDateTime = startDateTime;
            foreach (StubStageInfo stageInfo in _StageInfoArray)
            {
                StubItemInfo[] itemInfoArray = stageInfo.ItemInfoArray;
                if (itemInfoArray != null)
                {
                    for (Int32 index = 0; index < itemInfoArray.Length; index++)
                    {
                        StubItemInfo itemInfo = itemInfoArray[index];

                        // A non-null but empty array runs no items, so the stage passes without
                        // waiting while its start time still advances by the stage Duration.
                        IterateItem(totalDuration, startDateTime, startStageDateTime, startItemDateTime, stageInfo, itemInfo, index, itemInfoArray.Length, cancellationToken);

                        startItemDateTime += itemInfo.Duration;
                    }
                }
                else
                {
                    // With no item list, one nameless item spanning the whole stage is simulated
                    // and reported as index 0 of 0.
                    StubItemInfo itemInfo = new StubItemInfo { ItemName = null, Duration = stageInfo.Duration };

                    IterateItem(totalDuration, startDateTime, startStageDateTime, startItemDateTime, stageInfo, itemInfo, 0, 0, cancellationToken);

                    startItemDateTime += itemInfo.Duration;
                }
                // Stage start advances by the stage's own Duration, independently of how long its
                // items took or how their durations add up.
                startStageDateTime += stageInfo.Duration;
            }

            return _OperationResult;
        }

        private void IterateItem(TimeSpan totalDuration, DateTime startDateTime, DateTime startStageDateTime, DateTime startItemDateTime, StubStageInfo stageInfo, StubItemInfo itemInfo, Int32 index, Int32 length, CancellationToken cancellationToken)
        {
            DateTime nowDateTime = DateTime.UtcNow;
            TimeSpan elapsedStageTimeSpan = nowDateTime - startStageDateTime;
            TimeSpan elapsedTotalTimeSpan = nowDateTime - startDateTime;

            using (ProgressState.Access())
            {
                ProgressState.Stage = stageInfo.Stage;
                ProgressState.ItemName = itemInfo.ItemName;
                ProgressState.CurrentItem = index;
                ProgressState.TotalItem = length;

                // Fractions are elapsed seconds over planned seconds: 5 s into a 20 s stage that
                // began 10 s into a 30 s run gives StageCompletion 0.25 and Completion 0.5. A zero
                // Duration makes the double division yield NaN or infinity.
                ProgressState.StageCompletion = (Single)(elapsedStageTimeSpan.TotalSeconds / stageInfo.Duration.TotalSeconds);
                ProgressState.Completion = (Single)(elapsedTotalTimeSpan.TotalSeconds / totalDuration.TotalSeconds);
            }

            Boolean itemActive = true;
            DateTime targetItemDateTime = startItemDateTime + itemInfo.Duration;
            // The do-while sleeps at least once, so even a zero-length item takes one interval.
            do
            {
                Thread.Sleep(REPORT_INTERVAL);

                // Throwing with the same token the task was built with ends the operation as
                // canceled rather than faulted.
                cancellationToken.ThrowIfCancellationRequested();

                if ((nowDateTime = DateTime.UtcNow) < targetItemDateTime)
                {
                    elapsedStageTimeSpan = nowDateTime - startStageDateTime;
                    elapsedTotalTimeSpan = nowDateTime - startDateTime;
                }
                else
                {
                    // Once the target time is reached, elapsed time is pinned to the item's
                    // planned end so a late wake-up reports no more than the schedule allows, and
                    // the loop ends after this last update.
                    elapsedStageTimeSpan = targetItemDateTime - startStageDateTime;
                    elapsedTotalTimeSpan = targetItemDateTime - startDateTime;
                    itemActive = false;
                }

                using (ProgressState.Access())
                {
                    ProgressState.StageCompletion = (Single) (elapsedStageTimeSpan.TotalSeconds / stageInfo.Duration.TotalSeconds);
                    ProgressState.Completion = (Single) (elapsedTotalTimeSpan.TotalSeconds / totalDuration.TotalSeconds);
                }
            } while (itemActive);
        }
        #endregion
    }
}
