/*
 * Checks that CheckInternetConnectionTimer, started with SetTimer(500), posts no error while the
 * check address answers. It also checks that the timer posts the lost-connection error once the
 * address points where nothing answers.
 */
using System.Linq;
using System.Threading;
using Get.Front.DalmeNix;
using Get.Front.DalmeNix.Properties;
using Xunit;

namespace Tests
{
    public class ConnectionTimerTests
    {
        [Fact]
        public void LostConnectionIsReported()
        {
            var front = Stand.StartFront();
            CheckInternetConnectionTimer.SetTimer(500);
            Thread.Sleep(1500);
            Assert.Empty(front.ErrorMessages);

            // The indexer changes the setting in memory only; Reload in the finally block restores
            // the saved address for later tests.
            Settings.Default["CheckConnectionAddress"] = "http://127.0.0.1:1/";
            try
            {
                Assert.True(SpinWait.SpinUntil(() => !front.ErrorMessages.IsEmpty, 5000));
            }
            finally
            {
                Settings.Default.Reload();
                Thread.Sleep(300);
            }

            Assert.Equal("Соединение с интернетом потеряно, плагин временно остановлен!", front.ErrorMessages.First());
        }
    }
}
