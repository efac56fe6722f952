using System.Linq;
using Xunit;

public class StartTests
{
	[Fact]
	public void FirstStartOpensTheProfileEditorOverTheSearchPage() {
		using (TestApp app = new TestApp()) {
			string screen = app.Run("screen");
			Assert.StartsWith("windows: SearchPage ProfileEdit*", screen);
		}
	}
}
