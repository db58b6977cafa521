namespace ssphmcl.Tests
{
    using ssphmcl.Stubs;
    using Xunit;

    public class OnUserCloseTests
    {
        private int first;
        private int second;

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
            HmiRuntime runtime = new HmiRuntime();
            runtime.OnUserClose += this.First;
            runtime.OnUserClose += this.Second;
            runtime.CloseByUser();
            Assert.Equal(1, this.first);
            Assert.Equal(1, this.second);
        }

        [Fact]
        public void RemovingAHandlerUnadvisesOnlyIt()
        {
            HmiRuntime runtime = new HmiRuntime();
            runtime.OnUserClose += this.First;
            runtime.OnUserClose += this.Second;
            runtime.OnUserClose -= delegate { };
            runtime.OnUserClose -= this.First;
            runtime.CloseByUser();
            Assert.Equal(0, this.first);
            Assert.Equal(1, this.second);
        }

        [Fact]
        public void DisposingTheRuntimeUnadvisesEverySink()
        {
            HmiRuntime runtime = new HmiRuntime();
            runtime.OnUserClose += this.First;
            runtime.OnUserClose += this.Second;
            runtime.Dispose();
            runtime.CloseByUser();
            Assert.Equal(0, this.first + this.second);
        }
    }
}
