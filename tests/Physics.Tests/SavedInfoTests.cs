using System.Collections.Generic;
using Newtonsoft.Json;
using RG.WPF.Physics.Controls.Model;
using Xunit;

namespace Physics.Tests
{
    // The projectile numbers (fall time per height, the H -> v0 table, the curve) are computed inside
    // FlatThrowControl itself, a WPF UserControl, and no pure computation outside it exists; PresentationFramework
    // does not run under Mono. What runs without WPF is the saved JSON that the cards write and read back.
    public class SavedInfoTests
    {
        // FlatThrowControl.CreateElementScreenshot serializes its info; 039 PhysicsThrowWindow reads "Path" from it as a
        // dictionary and the card restores the state with ApplyInfo(string).
        [Fact]
        public void FlatThrowJsonGivesPathToTheWindowAndStateBackToTheCard()
        {
            string json = JsonConvert.SerializeObject(new SavePhysicsFlatThrowInfo
            {
                Id = "a1", Path = "/tmp/mirror/a1.png", ComboboxIndexH = 3, ComboboxIndexV = 2,
                IsFlashed = false, PlayStatus = "播放", PlayButtonTag = "\uE608", AnimationProgress = 0.5
            });

            var window = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
            SavePhysicsFlatThrowInfo back = JsonConvert.DeserializeObject<SavePhysicsFlatThrowInfo>(json);

            Assert.Equal("/tmp/mirror/a1.png", window["Path"] as string);
            Assert.Equal(3, back.ComboboxIndexH);
            Assert.Equal(2, back.ComboboxIndexV);
            Assert.False(back.IsFlashed);
            Assert.Equal("播放", back.PlayStatus);
            Assert.Equal(0.5, back.AnimationProgress);
        }

        // PhysicsLineToolControl saves every line with its parameters and combobox indices; 039 PhysicsLineWindow
        // reads Path from SavePhysicsLineInfo and the card rebuilds the lines from the same JSON.
        [Fact]
        public void LineToolJsonKeepsEveryLineAndThePath()
        {
            var saved = new SavePhysicsLineInfo { Path = "/tmp/mirror/b2.png", IsShowPoint = false, IsShowShardow = true, Timestep = 2.5 };
            saved.Lines.Add(new SavePhysicsLineItem { AcceleratedSpeed = 2, InitialSpeed = 0, CurrentSpeed = 8, Time = 4, SelectionAcceleratedSpeed = 7, SelectionInitialSpeed = 5, SelectionTime = 3 });
            saved.Lines.Add(new SavePhysicsLineItem { AcceleratedSpeed = -3, InitialSpeed = 6, CurrentSpeed = -6, Time = 4, SelectionAcceleratedSpeed = 2, SelectionInitialSpeed = 8, SelectionTime = 3 });

            SavePhysicsLineInfo back = JsonConvert.DeserializeObject<SavePhysicsLineInfo>(JsonConvert.SerializeObject(saved));

            Assert.Equal("/tmp/mirror/b2.png", back.Path);
            Assert.Equal(2, back.Lines.Count);
            Assert.Equal(-6, back.Lines[1].CurrentSpeed);
            Assert.Equal(8, back.Lines[1].SelectionInitialSpeed);
            Assert.False(back.IsShowPoint);
            Assert.True(back.IsShowShardow);
            Assert.Equal(2.5, back.Timestep);
        }
    }
}
