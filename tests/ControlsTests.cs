using System;
using System.Linq;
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
		Gui.Mouse(selector, "OnMouseClick", 80, 5);
		Assert.Equal(0, selector.SelectedIndex);
		Gui.Mouse(selector, "OnMouseClick", 10, 5);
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
			Gui.Mouse(strip, "OnMouseClick", second, 10);
			Assert.Equal(1, strip.SelectedIndex);
			// The gap between tabs hits nothing.
			Gui.Mouse(strip, "OnMouseClick", second - 10, 10);
			Assert.Equal(1, strip.SelectedIndex);
			Gui.Mouse(strip, "OnMouseClick", 2, 10);
			Assert.Equal(0, strip.SelectedIndex);
		}
	}

	[Fact]
	public void PatchNotesScrollByWheelAndDragWithinTheirLength() {
		using (Form form = new Form())
		using (PatchNotesView view = new PatchNotesView { Bounds = new Rectangle(0, 0, 300, 200) }) {
			form.Controls.Add(view);
			form.Show();
			view.SetNotes(PatchNotesParser.Parse(string.Concat(Enumerable.Repeat("# 1.0|01/12|T\n+ a\n* b\n! c\n", 10))));
			// The length is known after a paint.
			Assert.True(Gui.Pump(() => (int)Gui.Field(view, "contentHeight") > 0));
			int max = (int)Gui.Field(view, "contentHeight") - view.Height;
			Assert.True(max > 60);

			Gui.Raise(view, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 10, 10, -120));
			Assert.Equal(60, Gui.Field(view, "scroll"));
			Gui.Raise(view, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 10, 10, 240));
			Assert.Equal(0, Gui.Field(view, "scroll"));

			// A drag at the right edge: the whole track covers the whole length, and no further.
			Gui.Mouse(view, "OnMouseDown", 298, 10);
			Gui.Mouse(view, "OnMouseMove", 298, 1000);
			Assert.Equal(max, Gui.Field(view, "scroll"));
			Gui.Mouse(view, "OnMouseUp", 298, 1000);
			Gui.Mouse(view, "OnMouseMove", 298, 10);
			Assert.Equal(max, Gui.Field(view, "scroll"));
		}
	}
}
