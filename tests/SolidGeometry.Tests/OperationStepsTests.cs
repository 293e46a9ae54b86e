using System.Collections.Generic;
using RG.WPF.SolidGeometry.Utils;
using Xunit;

namespace SolidGeometry.Tests
{
    // The undo history of the solid window (OperationSteps) on a fake target. The Media3D payload of the real
    // Operation lives in PresentationCore, which Mono lacks, so the steps run here with string operations.
    public class OperationStepsTests
    {
        private class FakeTarget : IUndoRedo<string>
        {
            public List<string> Calls { get; } = new List<string>();
            public void Undo(string operation) => Calls.Add("undo " + operation);
            public void Redo(string operation) => Calls.Add("redo " + operation);
        }

        [Fact]
        public void UndoAndRecoverWalkTheHistoryThroughTheTarget()
        {
            var target = new FakeTarget();
            var steps = new OperationSteps<string>(target);
            steps.Add("stretch");
            steps.Add("fill");
            var seen = new List<string>();

            Assert.True(steps.Undo(op => seen.Add(op)));
            Assert.True(steps.HasNext());
            Assert.False(steps.Undo(op => seen.Add(op)));
            Assert.False(steps.Undo());
            Assert.True(steps.Recover(op => seen.Add(op)));

            Assert.Equal(new[] { "undo fill", "undo stretch", "redo stretch" }, target.Calls);
            Assert.Equal(new[] { "fill", "stretch", "stretch" }, seen);
            Assert.Equal(1, steps.CurRecordIndex);
        }

        [Fact]
        public void AddAfterUndoDropsTheStepsThatCouldBeRecovered()
        {
            var target = new FakeTarget();
            var steps = new OperationSteps<string>(target);
            steps.Add("a");
            steps.Add("b");
            steps.Add("c");
            steps.Undo();
            steps.Undo();

            steps.Add("d");

            Assert.Equal(new[] { "a", "d" }, steps.Records);
            Assert.False(steps.HasNext());
            Assert.False(steps.Recover());
            Assert.Equal(new[] { "undo c", "undo b" }, target.Calls);
        }
    }
}
