using System;
using Xunit;

namespace MCV.Tests
{
	public class MainFormDeviceTests : IClassFixture<DriveFixture>
	{
		private readonly DriveFixture drive;

		public MainFormDeviceTests(DriveFixture drive)
		{
			this.drive = drive;
		}

		[Fact]
		public void InfoUpdateFillsTheVersions()
		{
			using (FormHarness window = new FormHarness(this.drive))
			{
				window.Click("buttonInfoUpdate");
				Assert.Equal("2.51", window.Text("textBoxInfoAOC_SW_Version"));
			}
		}
	}
}
