using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

public class ControlsTests {
	[Fact]
	public void SelectorWrapsBothWaysAndStepsByHalf() {
		Selector selector = new Selector { Options = new[] { "a", "b", "c" }, Width = 100 };
		selector.SelectedIndex = 5;
		Assert.Equal(2, selector.SelectedIndex);
		selector.SelectedIndex = -1;
		Assert.Equal(2, selector.SelectedIndex);
		Gui.Raise(selector, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 80, 5, 0));
		Assert.Equal(0, selector.SelectedIndex);
		Gui.Raise(selector, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 10, 5, 0));
		Assert.Equal(2, selector.SelectedIndex);
	}

	[Fact]
	public void SliderClampsAndFollowsTheMouseWhilePressed() {
		Slider slider = new Slider { Width = 116 };
		int changes = 0;
		slider.ValueChanged += delegate { changes++; };
		slider.Value = 20;
		slider.Value = 11;
		Assert.Equal(10, slider.Value);
		Assert.Equal(1, changes);

		Gui.Mouse(slider, "OnMouseDown", 58, 5);
		Assert.Equal(5, slider.Value);
		Gui.Mouse(slider, "OnMouseMove", 8, 5);
		Assert.Equal(0, slider.Value);
		Gui.Mouse(slider, "OnMouseUp", 8, 5);
		Gui.Mouse(slider, "OnMouseMove", 108, 5);
		Assert.Equal(0, slider.Value);
	}

	[Fact]
	public void ToggleSwitchFlipsOnClick() {
		ToggleSwitch toggle = new ToggleSwitch();
		int changes = 0;
		toggle.CheckedChanged += delegate { changes++; };
		Gui.Click(toggle);
		Assert.True(toggle.Checked);
		Gui.Click(toggle);
		Assert.False(toggle.Checked);
		Assert.Equal(2, changes);
	}

	[Fact]
	public void TabStripSelectsTheClickedTab() {
		using (Form form = new Form())
		using (TabStrip strip = new TabStrip { Tabs = new[] { "Um", "Dois" }, Bounds = new Rectangle(0, 0, 300, 30) }) {
			form.Controls.Add(strip);
			form.Show();
			int second = TextRenderer.MeasureText("Um", Theme.Tab).Width + 22 + 3;
			Gui.Raise(strip, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, second, 10, 0));
			Assert.Equal(1, strip.SelectedIndex);
			// The gap between tabs hits nothing.
			Gui.Raise(strip, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, second - 10, 10, 0));
			Assert.Equal(1, strip.SelectedIndex);
			Gui.Raise(strip, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 2, 10, 0));
			Assert.Equal(0, strip.SelectedIndex);
		}
	}
}
