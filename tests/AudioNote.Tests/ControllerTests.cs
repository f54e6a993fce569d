using AudioNote.Controller;
using AudioNote.Platform.Droid.Forms;
using Xunit;

namespace AudioNote.Tests
{
	public class ControllerTests
	{
		[Fact]
		public void MenuItemAction_FollowsAndPerformsItsLinkedControllerAction()
		{
			var stopBtn = new AbstractAction();
			var performed = 0;
			stopBtn.ActionPerformed += (s, e) => performed++;
			stopBtn.Enabled = false;

			var menuItem = new MenuItemAction();
			menuItem.LinkedAction = stopBtn;
			Assert.False(menuItem.Enabled);
			menuItem.PerformAction();
			Assert.Equal(0, performed);

			stopBtn.Enabled = true;
			stopBtn.Text = "Stop";
			Assert.True(menuItem.Enabled);
			Assert.Equal("Stop", menuItem.Text);
			menuItem.PerformAction();
			Assert.Equal(1, performed);

			menuItem.LinkedAction = null;
			menuItem.PerformAction();
			Assert.Equal(1, performed);
		}
	}
}
