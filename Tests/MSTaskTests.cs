/*
 * Tests the Promise type, whose handlers settle over engine frames rather than at once. Settle
 * runs frames until a promise leaves Pending and fails the test if that never happens. The tests
 * then check results and states for chains, All, Race, both forms of Sequence, adoption of a
 * returned promise, logging of unhandled rejections and weighted progress.
 */
using System.Collections.Generic;
using MS.Task;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
    public class MSTaskTests : EngineTest
    {
        static void Settle(Promise promise)
        {
            // The 200 frame limit keeps a promise that never settles from hanging the test.
            Assert.True(Host.RunUntil(() => promise.state != Promise.State.Pending, 200, 0.1f));
        }

        [Fact]
        public void ChainsSettleOverFramesWithTheirResults()
        {
            // 1 becomes 2, and the last handler returns a promise, so the chain waits 0.5 seconds
            // and then settles with 2 * 10 = 20.
            var chain = Promise.Resolve(1)
                .Then(v => (int)v + 1)
                .Then(v => Promise.WaitSeconds(0.5f).Then(_ => (int)v * 10));
            // All takes task factories rather than promises and keeps results in task order, so
            // "slow" comes first although "fast" settles sooner.
            var all = Promise.All(new Promise.PromiseTask[] { () => Promise.WaitSeconds(0.3f).Then(_ => "slow"), () => Promise.Resolve("fast") });
            // Even a chain on Resolve(1) does not run its handlers right away, so it is still
            // pending here.
            Assert.Equal(Promise.State.Pending, chain.state);

            Settle(chain);
            Settle(all);

            Assert.Equal(20, chain.result);
            // Time.time of at least 0.5 shows that the wait used engine time.
            Assert.True(Time.time >= 0.5f);
            Assert.Equal(new object[] { "slow", "fast" }, (object[])all.result);
        }

        [Fact]
        public void AHandlerThatThrowsRejectsItsPromiseAndTheOtherHandlersStillRun()
        {
            var resolved = Promise.Resolve(1);
            // Both handlers hang off the same resolved promise; the throw rejects only failed,
            // whose result holds the exception object, while next still gets 1 + 1 = 2.
            var failed = resolved.Then(v => throw new System.InvalidOperationException("handler failed"));
            var next = resolved.Then(v => (int)v + 1);

            Settle(failed);
            Settle(next);

            Assert.Equal(Promise.State.Rejected, failed.state);
            Assert.IsType<System.InvalidOperationException>(failed.result);
            Assert.Equal(2, next.result);
        }

        [Fact]
        public void RaceSettlesAsTheFirstTaskToSettle()
        {
            // The 0.3 second task wins over the 0.6 second one.
            var won = Promise.Race(new Promise.PromiseTask[] { () => Promise.WaitSeconds(0.6f).Then(_ => "slow"), () => Promise.WaitSeconds(0.3f).Then(_ => "fast") });
            // A rejection that comes first rejects the whole race, and Catch turns the error into
            // the resolved value of caught.
            var failed = Promise.Race(new Promise.PromiseTask[] { () => Promise.WaitSeconds(0.6f).Then(_ => "slow"), () => Promise.Reject("failed first") });
            var caught = failed.Catch(err => err);

            Settle(won);
            Settle(caught);

            Assert.Equal("fast", won.result);
            Assert.Equal(Promise.State.Rejected, failed.state);
            Assert.Equal("failed first", caught.result);
        }

        [Fact]
        public void SequenceStartsEachTaskAfterThePreviousAndSettlesWithTheLastOrTheFirstFailure()
        {
            var steps = new List<string>();
            // Each step records when it starts and again after its 0.2 second wait, which shows
            // that the next step starts only after the previous one finishes.
            Promise.PromiseTask Step(string name)
            {
                return () =>
                {
                    steps.Add(name);
                    return Promise.WaitSeconds(0.2f).Then(_ => { steps.Add(name + " done"); return name; });
                };
            }
            var sequence = Promise.Sequence(new[] { Step("a"), Step("b") });
            // Rejecting the first task ends the sequence with that error, so Step("c") never runs
            // and steps holds no "c".
            var failing = Promise.Sequence(new Promise.PromiseTask[] { () => Promise.Reject("bad"), Step("c") }).Catch(err => err);

            Settle(sequence);
            Settle(failing);

            Assert.Equal("b", sequence.result);
            Assert.Equal(new[] { "a", "a done", "b", "b done" }, steps);
            Assert.Equal("bad", failing.result);
        }

        [Fact]
        public void SequenceWithAProviderHandsEachResultToTheNextCallUntilItGivesNull()
        {
            var given = new List<object>();
            // The provider gets null first and then each previous result; returning null ends the
            // sequence with the last result. Trace: null gives a wait for 1, 1 gives a wait for 2,
            // and 2 finds three entries and returns null, so the result is 2.
            var sequence = Promise.Sequence(previous =>
            {
                given.Add(previous);
                return given.Count < 3 ? Promise.WaitSeconds(0.1f).Then(_ => given.Count) : null;
            });

            Settle(sequence);

            Assert.Equal(new object[] { null, 1, 2 }, given);
            Assert.Equal(2, sequence.result);
        }

        [Fact]
        public void APromiseResolvedWithAPromiseAdoptsItsOutcome()
        {
            Promise.PromiseResolver inner = null;
            // The outer promise is resolved with a promise that is still pending, so it stays
            // pending until the inner resolver is used.
            var adopting = new Promise(resolver => resolver.Resolve(new Promise(r => inner = r)));
            Host.RunFrames(3);
            Assert.Equal(Promise.State.Pending, adopting.state);

            inner.Reject("inner failed");
            // The Catch is attached after inner.Reject and still gets the error, which the
            // adopting promise takes over unchanged.
            var caught = adopting.Catch(err => "caught " + err);
            Settle(caught);

            Assert.Equal(Promise.State.Rejected, adopting.state);
            Assert.Equal("caught inner failed", caught.result);
        }

        [Fact]
        public void ARejectionWithNoHandlerIsLoggedAsAnError()
        {
            var rejected = Promise.Reject("nobody listens");
            // After two frames the rejection with no handler has been logged as an error that
            // holds its value.
            Host.RunFrames(2);

            Assert.Equal(Promise.State.Rejected, rejected.state);
            Assert.Contains("Error: Missing Catch for error:nobody listens", logs);
        }

        [Fact]
        public void ThenWithAWeightMergesTheParentsAndTheReturnedPromisesProgress()
        {
            Promise.PromiseResolver parent = null;
            var progress = new List<int>();
            // With weight 100, the parent's progress and the returned wait's progress share one
            // range: parent progress 60 is reported as 60 / 2 = 30, resolving the parent reports
            // 50, and the wait carries it on to 100.
            var chain = new Promise(r => parent = r).Then(_ => Promise.WaitSeconds(1), 100).OnProgress(progress.Add);

            parent.UpdateProgress(60);
            parent.Resolve(null);
            Settle(chain);

            Assert.Equal(new[] { 30, 50 }, progress.GetRange(0, 2));
            Assert.Equal(100, progress[progress.Count - 1]);
            // Progress only rises, with no repeated values.
            for (int i = 1; i < progress.Count; i++)
            {
                Assert.True(progress[i] > progress[i - 1]);
            }
        }
    }
}
