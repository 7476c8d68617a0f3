// Issue 7: the app's start on the phone stand-in against the server stand-in.
using System.Linq;
using Xunit;

namespace IxlaVo.Tests
{
    public class StartTests : AppTest
    {
        [Fact]
        public void First_open_signs_in_syncs_and_shows_the_menu_and_the_home_dashboard()
        {
            SignIn();
            Assert.Contains(S.Device.Log, l => l.StartsWith("page:") && l.Contains("MasterPage"));
            Assert.Contains(S.Device.Log, l => l.StartsWith("page:") && l.Contains("Sincronia"));
        }
    }
}
