/*
 * Checks that OnUserClose subscriptions on the runtime stub reach their handlers through the event
 * provider and the connection point. xUnit builds a new instance for each test, so every test
 * starts with a fresh runtime and both counting handlers subscribed.
 */
namespace ssphmcl.Tests
{
    using ssphmcl.Stubs;
    using Xunit;

    public class OnUserCloseTests
    {
        private readonly HmiRuntime runtime = new HmiRuntime();
        private int first;
        private int second;

        public OnUserCloseTests()
        {
            this.runtime.OnUserClose += this.First;
            this.runtime.OnUserClose += this.Second;
        }

        private void First()
        {
            this.first++;
        }

        private void Second()
        {
            this.second++;
        }

        [Fact]
        public void EachHandlerIsCalledOnceWhenTheUserCloses()
        {
            this.runtime.CloseByUser();
            Assert.Equal(1, this.first);
            Assert.Equal(1, this.second);
        }

        [Fact]
        public void RemovingAHandlerUnadvisesOnlyIt()
        {
            // Removing a delegate that was never added must leave both subscriptions in place.
            // Only First is removed after that, so Second alone counts the close.
            this.runtime.OnUserClose -= delegate { };
            this.runtime.OnUserClose -= this.First;
            this.runtime.CloseByUser();
            Assert.Equal(0, this.first);
            Assert.Equal(1, this.second);
        }

        [Fact]
        public void DisposingTheRuntimeUnadvisesEverySink()
        {
            // Dispose is handed on to the event provider, and the test expects this to unadvise
            // both sinks so that neither handler runs afterward.
            this.runtime.Dispose();
            this.runtime.CloseByUser();
            Assert.Equal(0, this.first + this.second);
        }
    }
}
