/*
 * Tests the custom controls without showing a window by calling their protected handlers through
 * reflection. The progress bar must keep Value within 0 to Maximum and keep Maximum at least 1.
 * The slider must set its value from the mouse x position, clamp it to 100, and raise ValueChanged
 * only when the value changes. The toggle must flip and raise CheckedChanged once per click.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Game_Updater.Tests
{
    public class NostalgicUiTests
    {
        // The controls take the mouse through their protected handlers, as a real window would call them.
        private static void Raise(Control control, string handler, EventArgs e)
        {
            // NonPublic finds the protected handler, whether declared on the control or inherited.
            control.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
        }

        [Fact]
        public void ProgressBarKeepsValueWithinMaximum()
        {
            var bar = new NostalgicProgressBar();
            bar.Value = 150;
            Assert.Equal(100, bar.Value);
            bar.Value = -5;
            Assert.Equal(0, bar.Value);
            bar.Value = 80;
            // Lowering Maximum below Value pulls Value down to it.
            bar.Maximum = 50;
            Assert.Equal(50, bar.Value);
            // A zero maximum becomes 1, and Value follows it.
            bar.Maximum = 0;
            Assert.Equal(1, bar.Maximum);
            Assert.Equal(1, bar.Value);
        }

        [Fact]
        public void SliderIsSetFromMouseAndRaisesOnce()
        {
            var slider = new NostalgicSlider { Width = 116 };
            int changes = 0;
            slider.ValueChanged += delegate { changes++; };
            // A press at x 33 on a 116-wide slider sets 25 and raises one change.
            Raise(slider, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 33, 5, 0));
            Assert.Equal(25, slider.Value);
            Assert.Equal(1, changes);
            // An x far past the width clamps at 100.
            Raise(slider, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 500, 5, 0));
            Assert.Equal(100, slider.Value);
            Raise(slider, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 500, 5, 0));
            // After the button is released, a move changes nothing, so the count stays at 2.
            Raise(slider, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 0, 5, 0));
            Assert.Equal(100, slider.Value);
            Assert.Equal(2, changes);
        }

        [Fact]
        public void ToggleFlipsOnClickAndRaisesOnce()
        {
            var toggle = new NostalgicToggle();
            int changes = 0;
            toggle.CheckedChanged += delegate { changes++; };
            Raise(toggle, "OnClick", EventArgs.Empty);
            Assert.True(toggle.Checked);
            Assert.Equal(1, changes);
            Raise(toggle, "OnClick", EventArgs.Empty);
            Assert.False(toggle.Checked);
            Assert.Equal(2, changes);
        }
    }
}
